INSERT INTO Administrators (LoginName) VALUES ('editor');
INSERT INTO `User` (NickName, Email) VALUES ('小明', 'xiaoming@quasalia.example');
INSERT INTO ProjectProposal (UserID, Status) VALUES (1, 'Submitted');
