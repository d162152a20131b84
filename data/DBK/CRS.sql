-- CRS.db: coordinate systems by the host's code and description, with the srsName attribute that GML export writes (autocad_survey_getsrs).
CREATE TABLE CRS (CODE TEXT PRIMARY KEY, DESC TEXT DEFAULT '', EPSG INTEGER);
CREATE VIEW qry_crs AS SELECT CODE AS code, DESC AS desc, 'srsName="EPSG:' || EPSG || '"' AS srs FROM CRS;
INSERT INTO CRS (CODE,DESC,EPSG) VALUES ('UTM83-32','ETRS89 / UTM zone 32N',25832),('UTM83-33','ETRS89 / UTM zone 33N',25833),('DHDN.Berlin/Cassini','DHDN / Soldner Berlin',3068),('DHDN.GK3','DHDN / 3-degree Gauss-Krueger zone 3',31467);
