select v.ID, v.ATT_VALUE as NAME from DEF_ATTVALUE v join DEF_ATTLIST l on l.ID = v.ATT_LIST where l.NAME = 'XP_StylesheetListe' order by v.ID
