/*
 * Stands in for the interpreter's runtime library (telsalin110.dll), which the class of an
 * exported assembly loads to run its functions (ToTelsalin._ToTelsalin). It is not part of the
 * product. Loading it starts the interpreter inside the running program: its load-time
 * constructor uses Mono's embedding API to load the interpreter stand-in (Interpreter.dll, beside
 * this library) into the current domain and run Stubs.Interpreter.Hosted(), which makes an
 * interpreter and starts the bridge as any interpreter does.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/threads.h>

__attribute__((constructor)) static void start(void) {
    Dl_info self;
    char path[4096];
    MonoDomain *d = mono_domain_get();
    MonoObject *exc = NULL;
    if (d == NULL || !dladdr((void *)start, &self))
        return;
    const char *slash = strrchr(self.dli_fname, '/');
    int dir = slash ? (int)(slash - self.dli_fname + 1) : 0;
    snprintf(path, sizeof path, "%.*sInterpreter.dll", dir, self.dli_fname);
    mono_thread_attach(d);
    MonoAssembly *a = mono_domain_assembly_open(d, path);
    if (a == NULL)
        return;
    MonoMethodDesc *md = mono_method_desc_new("Stubs.Interpreter:Hosted()", 1);
    MonoMethod *m = mono_method_desc_search_in_image(md, mono_assembly_get_image(a));
    mono_method_desc_free(md);
    if (m != NULL)
        mono_runtime_invoke(m, NULL, NULL, &exc);
}
