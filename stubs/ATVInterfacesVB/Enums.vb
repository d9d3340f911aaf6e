' Stand-in for the host's enumerations of its interface library. The codes are those of the input
' fields StrSpec_FlowDirection (StreamFlow 1, PassFlow 2) and StrSpec_Shellside (1, 2).

Public Enum CEns_MCHE_Dir_t
    ECHE_PullPush = 1
    ECHE_PushPull = 2
End Enum

Public Enum CEns_MCHE_Sides_t
    ECHE_Shell_Side = 1
    ECHE_Tube_Side = 2
End Enum
