/* Stand-in for the host's native AcCore.dll, of which the plug-ins call acedRegisterFilterWinMsg and
   acedRemoveFilterWinMsg (Cdecl). The host hands each window message to the registered filter functions before
   it handles it; the stand-in has no Windows messages, so it keeps the filters and hands them none. Register
   answers true (1) once the filter is kept (again for one kept already), false (0) without a filter or room;
   remove answers true for a kept filter, which it lets go, false for another.
   Built by stubs/AutoCAD/AutoCAD.csproj as libaccore.so; braraVia.AutoCAD.dll.config maps AcCore.dll's
   decorated names to these. */
#define MAX_FILTERS 64

typedef int (*FilterWinMsg)(void *msg);
static FilterWinMsg filters[MAX_FILTERS];

int acedRegisterFilterWinMsg(FilterWinMsg filter)
{
    int i, free = -1;
    for (i = 0; filter && i < MAX_FILTERS; i++)
    {
        if (filters[i] == filter) return 1;
        if (!filters[i] && free < 0) free = i;
    }
    if (free < 0) return 0;
    filters[free] = filter;
    return 1;
}

int acedRemoveFilterWinMsg(FilterWinMsg filter)
{
    int i;
    for (i = 0; filter && i < MAX_FILTERS; i++)
        if (filters[i] == filter) { filters[i] = 0; return 1; }
    return 0;
}
