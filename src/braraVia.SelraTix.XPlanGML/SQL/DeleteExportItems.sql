delete from CONV_EXPORT where ID in ({0})
