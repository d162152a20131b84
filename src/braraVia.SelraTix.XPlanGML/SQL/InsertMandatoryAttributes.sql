insert into CONV_ATTRIBS (ATT_ID, ATT_VALID, ATT_VALUE, CASE_ID)
select n.ID, v.ID, v.ATT_VALUE, c.ID
from CONV_CASES c join DEF_OBJREFS_ALL r on r.OBJ_ID = c.OBJ_ID join DEF_ATTNAME n on n.ATT_OBJ = r.REF_ID
 join DEF_ATTVALUE v on v.ID = (select min(ID) from DEF_ATTVALUE where ATT_LIST = n.ATT_LIST)
where n.ATT_CARD in (2, 4) and n.ATT_TYPE = 5 and n.ATT_LIST > 1
  and not exists (select 1 from CONV_ATTRIBS a where a.CASE_ID = c.ID and a.ATT_ID = n.ID)
