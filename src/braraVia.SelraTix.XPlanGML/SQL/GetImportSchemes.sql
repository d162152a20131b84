select ID, NAME, "DESC" from CONV_SCHEMES order by ID
