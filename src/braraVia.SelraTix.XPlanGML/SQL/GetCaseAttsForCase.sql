select a.ID, n.ATT_NAME, ifnull(a.ATT_VALUE, v.ATT_VALUE) as ATT_VALUE, ifnull(v.ATT_DESC, n.ATT_DESC) as ATT_DESC, n.ATT_ISIDENT
from CONV_ATTRIBS a join DEF_ATTNAME n on n.ID = a.ATT_ID left join DEF_ATTVALUE v on v.ID = a.ATT_VALID
where a.CASE_ID = {0} order by n.ATT_POS
