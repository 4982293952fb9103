/*
 * Stand-in for CPlusPlus.dll, the native RSA library the programs call through scRsa. Only
 * RsaCryptoService is here: a raw RSA modular exponentiation with OpenSSL's BN. Input and output
 * are hex; the output is padded with leading zeros to the modulus length. Modes 1 (sign) and
 * 12 (decrypt) use the private exponent, modes 2 (design) and 11 (encrypt) the public one.
 */
#include <stdio.h>
#include <string.h>
#include <ctype.h>
#include <openssl/bn.h>

int RsaCryptoService(int iMode, char *cModule, char *cPubExpo, char *cPriExpo, char *cP, char *cQ,
                     char *cInput, char *cOutput, int *iRetCode, char *cErrDesc)
{
    BIGNUM *n = NULL, *e = NULL, *m = NULL, *r = NULL;
    BN_CTX *ctx = BN_CTX_new();
    char *hex = NULL;
    const char *exponent = (iMode == 1 || iMode == 12) ? cPriExpo : cPubExpo;
    int ret = -1;

    cOutput[0] = '\0';
    if (iMode != 1 && iMode != 2 && iMode != 11 && iMode != 12) {
        strcpy(cErrDesc, "unknown mode");
    } else if (!BN_hex2bn(&n, cModule) || !BN_hex2bn(&e, exponent) || !BN_hex2bn(&m, cInput)) {
        strcpy(cErrDesc, "invalid hex input");
    } else if (BN_cmp(m, n) >= 0) {
        strcpy(cErrDesc, "input is not smaller than the modulus");
    } else {
        r = BN_new();
        if (BN_mod_exp(r, m, e, n, ctx)) {
            int width = BN_num_bytes(n) * 2, i;
            hex = BN_bn2hex(r);
            int len = (int)strlen(hex);
            if (len == 1 && hex[0] == '0') len = 0;
            memset(cOutput, '0', width - len);
            for (i = 0; i < len; i++) cOutput[width - len + i] = (char)toupper((unsigned char)hex[i]);
            cOutput[width] = '\0';
            cErrDesc[0] = '\0';
            ret = 0;
        } else {
            strcpy(cErrDesc, "modular exponentiation failed");
        }
    }

    *iRetCode = ret;
    OPENSSL_free(hex);
    BN_free(n); BN_free(e); BN_free(m); BN_free(r);
    BN_CTX_free(ctx);
    return ret;
}
