select c.ID, o.OBJ_NAME, n.ATT_NAME, v.ATT_VALUE, c.OBJ_TOPOL, c.OBJ_DESC, c.PARENT_ID
from CONV_CASES c join DEF_OBJNAME o on o.ID = c.OBJ_ID
 left join DEF_ATTNAME n on n.ID = c.OBJ_PPOATTID left join DEF_ATTVALUE v on v.ID = c.OBJ_PPOSTYLE
order by c.ID
