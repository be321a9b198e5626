/* Stand-in for SinoPacSorApiCA.dll, the broker's signing library, which can't be had here. It signs
 * an order request for an account whose certificate is listed in sorapi-data.txt beside it, and
 * refuses (-1) for any other account. */
#define _GNU_SOURCE
#include "signature.h"

int CA_Sign(const char *account, const char *data, char *signature, int size)
{
    char secret[256];
    if (!account || !data || !sor_cert_secret((void *)CA_Sign, account, secret, sizeof secret))
        return -1;
    sor_signature(secret, data, signature, size);
    return 0;
}
