select '<XCases version="' || (select VERSION from CONV_VERSION) || '">' || ifnull(group_concat(CASEXML, ''), '') || '</XCases>' from
(select '<XCase><Description>' || replace(replace(replace(ifnull(c.OBJ_DESC, ''), '&', '&amp;'), '<', '&lt;'), '"', '&quot;') || '</Description><XPObj object="' || o.OBJ_NAME || '" topology="' || c.OBJ_TOPOL || '">'
  || ifnull((select group_concat('<Attribute name="' || n.ATT_NAME || '" value="' || replace(replace(replace(ifnull(a.ATT_VALUE, v.ATT_VALUE), '&', '&amp;'), '<', '&lt;'), '"', '&quot;') || '"/>', '')
     from CONV_ATTRIBS a join DEF_ATTNAME n on n.ID = a.ATT_ID left join DEF_ATTVALUE v on v.ID = a.ATT_VALID where a.CASE_ID = c.ID), '') || '</XPObj>'
  || ifnull('<PPO>' || (select ATT_NAME from DEF_ATTNAME where ID = c.OBJ_PPOATTID) || '</PPO>', '')
  || ifnull('<Style>' || (select ATT_VALUE from DEF_ATTVALUE where ID = c.OBJ_PPOSTYLE) || '</Style>', '')
  || '<SCObj profile="' || replace(replace(replace(t.SC_PROF, '&', '&amp;'), '<', '&lt;'), '"', '&quot;') || '" code="' || replace(replace(replace(t.SC_CODE, '&', '&amp;'), '<', '&lt;'), '"', '&quot;') || '">' || replace(replace(replace(ifnull(t.SC_TEXT, ''), '&', '&amp;'), '<', '&lt;'), '"', '&quot;') || '</SCObj></XCase>' as CASEXML
 from (select * from CONV_IMPORT where {0}) t join CONV_CASES c on c.ID = t.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID order by t.ID)
