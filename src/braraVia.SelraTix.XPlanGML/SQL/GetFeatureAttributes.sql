-- Called without a feature id (all features), the placeholder stays as it is and the filter is off.
select r.OBJ_ID, a.ID, a.ATT_NAME, a.ATT_DESC, a.ATT_ISREL, a.ATT_SBN, a.ATT_ISIDENT, a.ATT_ISSONDER, a.ATT_GRDTYPE, a.ATT_TYPE, a.ATT_LIST,
 a.ATT_POS, a.ATT_CARD, s.OBJ_ID as REFOBJ_ID, ro.OBJ_NAME as REFOBJ_NAME
from DEF_OBJREFS_ALL r join DEF_ATTNAME a on a.ATT_OBJ = r.REF_ID
 left join DEF_ATTSTRUC s on s.ATT_ID = a.ID left join DEF_OBJNAME ro on ro.ID = s.OBJ_ID
where ('{0}' not glob '[0-9]*' or r.OBJ_ID = '{0}')
order by r.OBJ_ID, r.POS_ID desc, a.ATT_POS
