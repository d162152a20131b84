select o.uniqueid, o.code_nr, '<' || x.OBJ_NAME || '>' || ifnull((select group_concat('<' || n.ATT_NAME || '>' || ifnull(a.ATT_VALUE, v.ATT_VALUE) || '</' || n.ATT_NAME || '>', '')
  from xdb.CONV_ATTRIBS a join xdb.DEF_ATTNAME n on n.ID = a.ATT_ID left join xdb.DEF_ATTVALUE v on v.ID = a.ATT_VALID where a.CASE_ID = c.ID), '') || '</' || x.OBJ_NAME || '>'
from objekte o join xdb.CONV_CASES c on c.ID = o.{0} join xdb.DEF_OBJNAME x on x.ID = c.OBJ_ID
where substr(x.OBJ_NAME, 1, 1) = '{1}'
