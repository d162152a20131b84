update DEF_OBJNAME set OBJ_TOPOL = case upper(OBJ_NAME) when 'XP_FPO' then 1 when 'XP_LPO' then 2 when 'XP_LTO' then 2 else 3 end
where OBJ_TYPE = 1 and upper(OBJ_NAME) in ('XP_FPO', 'XP_LPO', 'XP_LTO', 'XP_PPO', 'XP_PTO', 'XP_TPO');
update CONV_CASES set OBJ_TOPOL = (select OBJ_TOPOL from DEF_OBJNAME where ID = CONV_CASES.OBJ_ID)
where OBJ_ID in (select ID from DEF_OBJNAME where OBJ_TYPE = 1 and OBJ_TOPOL > 0)
