/*
 * Stand-in for mbuuid.dll, which reads the motherboard id on Windows. getmbuuid returns this
 * machine's id (/etc/machine-id) as a malloc'd string; an empty one when it cannot be read.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

char *getmbuuid(void)
{
    char *id = calloc(65, 1);
    FILE *file = fopen("/etc/machine-id", "r");
    if (file == NULL) file = fopen("/var/lib/dbus/machine-id", "r");
    if (file != NULL) {
        if (fgets(id, 65, file) == NULL) id[0] = '\0';
        fclose(file);
    }
    id[strcspn(id, "\r\n")] = '\0';
    return id;
}
