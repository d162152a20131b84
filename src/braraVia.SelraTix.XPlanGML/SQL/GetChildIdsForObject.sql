select distinct OBJ_ID from DEF_OBJREFS_ALL where REF_ID = {0} and POS_ID > 0
