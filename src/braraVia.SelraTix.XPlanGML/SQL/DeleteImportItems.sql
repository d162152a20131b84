delete from CONV_IMPORT where ID in ({0})
