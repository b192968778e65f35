/*
 * Stand-in for the native engine ICQInterface.dll, which can't be had (see engine.md and the
 * README). Each entry point that BrideRo.ICQWrapper imports takes VARIANT pointers and forwards
 * them, as IntPtr, to the static method of the same name of the managed engine
 * ICQInterfaceEngine.dll found beside this library, through Mono's embedding API; the method's
 * int is the call's result. No linking is needed: the symbols come from the mono process.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

/* The engine assembly or its method can't be found, or the method threw. */
#define E_ENGINE ((int)0x80004005)

static MonoClass *engine_class(void)
{
    static MonoDomain *domain;
    static MonoClass *klass;
    MonoDomain *current = mono_domain_get();

    if (klass == NULL || domain != current) {
        Dl_info info;
        char lib[4096];
        char path[4096];
        MonoAssembly *assembly;

        if (dladdr((void *)engine_class, &info) == 0 || info.dli_fname == NULL)
            return NULL;
        snprintf(lib, sizeof lib, "%s", info.dli_fname);
        snprintf(path, sizeof path, "%s/ICQInterfaceEngine.dll", dirname(lib));
        assembly = mono_domain_assembly_open(current, path);
        if (assembly == NULL)
            return NULL;
        klass = mono_class_from_name(mono_assembly_get_image(assembly), "ICQInterface", "Engine");
        domain = current;
    }
    return klass;
}

static int forward(const char *name, void **args, int count)
{
    MonoClass *klass = engine_class();
    MonoMethod *method;
    MonoObject *exception = NULL;
    MonoObject *result;

    if (klass == NULL || (method = mono_class_get_method_from_name(klass, name, count)) == NULL)
        return E_ENGINE;
    result = mono_runtime_invoke(method, NULL, args, &exception);
    if (exception != NULL || result == NULL)
        return E_ENGINE;
    return *(int *)mono_object_unbox(result);
}

#define ENTRY1(name) int name(void *a) { void *args[] = { &a }; return forward(#name, args, 1); }
#define ENTRY2(name) int name(void *a, void *b) { void *args[] = { &a, &b }; return forward(#name, args, 2); }

ENTRY1(Squaraus)
ENTRY1(Katoblepa)
ENTRY2(Sbarabaus)
ENTRY2(Giovane)
ENTRY2(SuperGiovane)
ENTRY2(Pinocchio)
ENTRY2(Jonathan)
ENTRY2(BimboGigi)
ENTRY2(Jurgen)
ENTRY2(Nico)
ENTRY2(Cobalto)
ENTRY2(Ludmillo)
ENTRY2(Gualtiero)
ENTRY2(Francine)

int Ted(void *a, void *b, void *c, void *d)
{
    void *args[] = { &a, &b, &c, &d };
    return forward("Ted", args, 4);
}
