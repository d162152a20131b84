update CONV_IMPORT set SC_PROF = '{0}' where ID in ({1})
