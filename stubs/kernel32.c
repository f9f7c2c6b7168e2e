/* Stand-in for the Windows loader functions of kernel32.dll that PixcavatorFacade.NativeMethods declares,
   over dlopen. Built as kernel32.dll.so, a name under which .NET on Linux finds DllImport("kernel32.dll").
   Loaded modules are kept in a small table with a reference count, as Windows counts them. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

#define MAXIMUM_MODULES 32

typedef struct
{
    char name[256];
    void *handle;
    int references;
} Module;

static Module modules[MAXIMUM_MODULES];

/* The module loaded under name, compared as Windows does: case-insensitively, with ".dll" taken when the
   name has none. The name so completed is left in fullName. */
static Module *FindModule(const char *name, char *fullName)
{
    int i;
    snprintf(fullName, sizeof(modules[0].name), strchr(name, '.') ? "%s" : "%s.dll", name);
    for (i = 0; i < MAXIMUM_MODULES; i++)
    {
        if (modules[i].handle != NULL && strcasecmp(modules[i].name, fullName) == 0)
        {
            return &modules[i];
        }
    }
    return NULL;
}

/* The module with this handle; a NULL handle finds a free entry. */
static Module *FindHandle(void *handle)
{
    int i;
    for (i = 0; i < MAXIMUM_MODULES; i++)
    {
        if (modules[i].handle == handle)
        {
            return &modules[i];
        }
    }
    return NULL;
}

int LoadLibraryA(const char *name)
{
    char fullName[sizeof(modules[0].name)];
    Module *module = FindModule(name, fullName);
    if (module == NULL)
    {
        void *handle = dlopen(fullName, RTLD_NOW);
        if (handle == NULL)
        {
            return 0;
        }
        module = FindHandle(handle);
        if (module == NULL)
        {
            module = FindHandle(NULL);
            strcpy(module->name, fullName);
            module->handle = handle;
        }
    }
    module->references++;
    return 1;
}

int GetModuleHandleExA(int flags, const char *name, void **module)
{
    char fullName[sizeof(modules[0].name)];
    Module *found = FindModule(name, fullName);
    *module = found != NULL ? found->handle : NULL;
    if (found != NULL)
    {
        found->references++;
    }
    return found != NULL;
}

void *GetProcAddress(void *module, const char *name)
{
    return module != NULL ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    Module *found = module != NULL ? FindHandle(module) : NULL;
    if (found == NULL)
    {
        return 0;
    }
    if (--found->references == 0)
    {
        dlclose(found->handle);
        found->handle = NULL;
    }
    return 1;
}
