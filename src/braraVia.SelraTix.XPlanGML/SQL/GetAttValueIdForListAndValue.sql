select ID from DEF_ATTVALUE where ATT_LIST = {0} and ATT_VALUE = '{1}'
