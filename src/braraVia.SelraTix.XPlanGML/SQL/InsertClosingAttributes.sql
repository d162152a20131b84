update CONV_CASES set OBJ_DESC = (select OBJ_NAME from DEF_OBJNAME where ID = CONV_CASES.OBJ_ID)
where OBJ_DESC is null or length(trim(OBJ_DESC)) = 0;
delete from CONV_ATTRIBS where CASE_ID not in (select ID from CONV_CASES)
