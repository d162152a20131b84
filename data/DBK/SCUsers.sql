-- SCUsers.db: the settings of each user (SCStd.GetUserSetting*/SetUserSetting*); defaults come from SCSys.db. One statement a line.
CREATE TABLE SETTINGS (ID INTEGER PRIMARY KEY AUTOINCREMENT, CATEGORIE TEXT, NAME TEXT, VALUE TEXT DEFAULT '', USERNAME TEXT);
