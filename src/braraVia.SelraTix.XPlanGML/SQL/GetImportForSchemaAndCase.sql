select ID, SC_PROF, SC_CODE, SC_TEXT from CONV_IMPORT where SCHEMA_ID = {0} and CASE_ID = {1} order by ID
