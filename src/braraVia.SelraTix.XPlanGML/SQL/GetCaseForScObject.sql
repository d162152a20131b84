select c.ID, o.OBJ_NAME, c.OBJ_DESC
from CONV_EXPORT e join CONV_CASES c on c.ID = e.CASE_ID join DEF_OBJNAME o on o.ID = c.OBJ_ID
 join CONV_PLANART p on p.ID = o.OBJ_PLAN join DEF_OBJNAME po on po.ID = p.PLAN_OBJID
where e.SC_PROF = '{0}' and e.SC_CODE = '{1}' and substr(po.OBJ_NAME, 1, 1) = substr(' FBLRS', {2} + 1, 1)
order by e.ID
