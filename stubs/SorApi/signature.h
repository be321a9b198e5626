/* Shared by the two stand-ins: the signature over an order request, a keyed 64-bit FNV-1a hash in
 * hex, so that the SorApi stand-in can check what the CA stand-in signed. */
#include <stdio.h>
#include <string.h>

static void sor_signature(const char *secret, const char *data, char *out, int size)
{
    unsigned long long h = 1469598103934665603ULL;
    const char *parts[3] = { secret, "|", data };
    for (int p = 0; p < 3; p++)
        for (const unsigned char *s = (const unsigned char *)parts[p]; *s; s++)
            h = (h ^ *s) * 1099511628211ULL;
    snprintf(out, size, "%016llx", h);
}

/* Opens sorapi-data.txt in the folder of the library holding `symbol`; NULL when it can't. */
#include <dlfcn.h>
static FILE *sor_data_file(void *symbol)
{
    Dl_info info;
    char path[4096];
    if (!dladdr(symbol, &info)) return NULL;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "sorapi-data.txt");
    return fopen(path, "r");
}

/* Reads the secret of an account's certificate ("cert IVACNO SECRET") from the data file; 0 when
 * there is none. */
static int sor_cert_secret(void *symbol, const char *account, char *secret, int size)
{
    char line[512], id[128], key[256];
    FILE *f = sor_data_file(symbol);
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f))
        if (sscanf(line, "cert %127s %255s", id, key) == 2 && strcmp(id, account) == 0)
            found = snprintf(secret, size, "%s", key) > 0;
    if (f) fclose(f);
    return found;
}
