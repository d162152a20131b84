select CASE_ID, ATT_NAME, ATT_VALUE from
(select a.CASE_ID, n.ATT_NAME, ifnull(a.ATT_VALUE, ifnull(v.ATT_VALUE, '')) as ATT_VALUE
 from CONV_ATTRIBS a join DEF_ATTNAME n on n.ID = a.ATT_ID left join DEF_ATTVALUE v on v.ID = a.ATT_VALID)
