select v.ID, v.ATT_VALUE, v.ATT_DESC from DEF_ATTVALUE v join DEF_ATTLIST l on l.ID = v.ATT_LIST where l.NAME = '{0}' order by v.ID
