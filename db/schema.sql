CREATE TABLE `User` (
    UserID INT AUTO_INCREMENT PRIMARY KEY,
    NickName VARCHAR(50),
    Email VARCHAR(100)
);

CREATE TABLE Administrators (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    LoginName VARCHAR(50) UNIQUE
);

CREATE TABLE ProjectProposal (
    ProposalID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT,
    Status VARCHAR(20)
);

CREATE TABLE Project (
    ProjectID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT,
    Status VARCHAR(20)
);

CREATE TABLE ProjectCreationCode (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CreateCode VARCHAR(20),
    ExpiredDate DATETIME,
    IsUsed BOOL,
    UserID INT,
    ProposalID INT,
    Editor VARCHAR(50)
);

CREATE TABLE Message (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Content TEXT,
    CreatedBy VARCHAR(50),
    CreatedTime DATETIME,
    `From` INT,
    MsgCategory VARCHAR(20),
    ProjectId INT,
    ProposalId INT,
    Status VARCHAR(20),
    `To` INT
);

CREATE TABLE OperationalTransaction (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CreatedBy VARCHAR(50),
    CreateTime DATETIME,
    LoginName VARCHAR(50),
    OperationDescription VARCHAR(500),
    OperationResult VARCHAR(20),
    OperationType VARCHAR(20)
);
