select o.ID, o.OBJ_NAME, o.OBJ_TOPOL, o.OBJ_DESC, o.OBJ_TYPE, o.OBJ_PLAN, p.ID as PLAN_ID, p.PLAN_NAME, p.PLAN_OBJID, po.OBJ_NAME as PLAN_OBJNAME
from DEF_OBJNAME o left join CONV_PLANART p on p.ID = o.OBJ_PLAN left join DEF_OBJNAME po on po.ID = p.PLAN_OBJID
order by o.OBJ_NAME
