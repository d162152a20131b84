select REF_ID from DEF_OBJREFS_ALL where OBJ_ID = {0} and POS_ID > 0 order by POS_ID
