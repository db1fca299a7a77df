/*
 * Stand-in for pp7device.dll, the fiscal cash register's native driver, for machines with no register.
 * It keeps the port name, answers the info request (17) with the register's identity, and appends every
 * command that reaches it to a journal; it keeps no fiscal memory, prints nothing and knows no licence.
 * PP7DEVICE_SERIAL is the register's fiscal serial (unset: not fiscalized yet, the serial is blank);
 * PP7DEVICE_JOURNAL is the journal file, else pp7device.journal in the current folder.
 * Built with gcc as libpp7device.so, which Mono loads for [DllImport("pp7device.dll")].
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char port[64];
static int deschis;

static void jurnal(const char *id, const char *txt)
{
    const char *cale = getenv("PP7DEVICE_JOURNAL");
    FILE *f = fopen(cale && *cale ? cale : "pp7device.journal", "a");
    if (f)
    {
        fprintf(f, "%s;%s\n", id, txt ? txt : "");
        fclose(f);
    }
}

void __Config(int TimeOut, int RetryCount, int BaudRate, const char *CommName)
{
    snprintf(port, sizeof port, "%s", CommName ? CommName : "");
}

void __Open(void)
{
    deschis = port[0] != 0;
}

int __Active(void)
{
    return deschis;
}

int __Testcommunication(void)
{
    return deschis;
}

void __Close(void)
{
    deschis = 0;
}

int __Execute(int Id, int Count, const char *txt, unsigned char *receivetxt)
{
    char id[16];
    snprintf(id, sizeof id, "%d", Id);
    jurnal(id, txt);

    if (Id == 17)
    {
        /* [2..3] fiscal ID code, [4..13] fiscal serial, [37] status */
        const char *serie = getenv("PP7DEVICE_SERIAL");
        memset(receivetxt, ' ', 38);
        memcpy(receivetxt + 2, "01", 2);
        if (serie)
            memcpy(receivetxt + 4, serie, strnlen(serie, 10));
        receivetxt[37] = '0';
        receivetxt[38] = 0;
    }
    return 1;
}

int __DownLoadDepartment(const char *filename)
{
    jurnal("DownLoadDepartment", filename);
    return 1;
}
