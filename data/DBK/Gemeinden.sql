-- Gemeinden.db: the municipality table GEMLIST of the XPlanGML municipality lookup (CityItems); ScXPlanImportCities replaces its rows from a ';'-separated file.
CREATE TABLE GEMLIST (KEY_LAND text, KEY_REGBEZ text, KEY_KREIS text, KEY_VERBAND text, KEY_GEMEINDE text, KEY_TYP text, LAND text, REGBEZ text, KREIS text, VERBAND text, GEMEINDE text, TYP text, PLZ text, AGS text, RGS text, AREA text);
INSERT INTO GEMLIST VALUES ('09','1','62','0000','000','61','Bayern','Oberbayern','München','','München','Kreisfreie Stadt','80331','09162000','091620000000','310,7');
INSERT INTO GEMLIST VALUES ('05','3','15','0000','000','61','Nordrhein-Westfalen','Köln','Köln','','Köln','Kreisfreie Stadt','50667','05315000','053150000000','405,0');
INSERT INTO GEMLIST VALUES ('08','1','16','0019','019','64','Baden-Württemberg','Stuttgart','Esslingen','Esslingen am Neckar','Esslingen am Neckar','Große Kreisstadt','73728','08116019','081160019019','46,4');
