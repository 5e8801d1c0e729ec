/*
 * Stand-in for sdtapi.dll, the driver of the second-generation ID-card reader, a device that cannot be
 * had here. Built with gcc into libsdtapi.so, where Mono finds it for "sdtapi.dll". The card on the
 * reader is a text file whose path is the environment variable SDTAPI_CARD (default card.txt); no such
 * file means no card. One field a line, as key=value:
 *   name, sex (code), nation (code), birth (yyyyMMdd), address, id, issuer, from, to (yyyyMMdd or 长期),
 *   photo (the file holding the card's photo bytes, beside the card file)
 * SDT_ReadBaseMsg gives the text as the reader does: a 256-byte record of UTF-16LE, each field padded
 * with spaces to its width in characters, the rest reserved. It fails when the lengths passed in are
 * smaller than the text record or the largest photo.
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FIELD_COUNT 9
#define PHOTO_MAX 1024
#define TEXT_SIZE 256

static const char *field_keys[FIELD_COUNT] = { "name", "sex", "nation", "birth", "address", "id", "issuer", "from", "to" };
static const int field_widths[FIELD_COUNT] = { 15, 1, 2, 8, 35, 18, 15, 8, 8 };

static const char *card_path(void)
{
    const char *path = getenv("SDTAPI_CARD");
    return path != NULL && *path != '\0' ? path : "card.txt";
}

/* Reads the value of key from the card file into value; an absent key gives "". */
static void card_value(FILE *card, const char *key, char *value, size_t size)
{
    char line[512];
    size_t key_length = strlen(key);
    value[0] = '\0';
    rewind(card);
    while (fgets(line, sizeof line, card) != NULL)
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (strncmp(line, key, key_length) == 0 && line[key_length] == '=')
        {
            snprintf(value, size, "%s", line + key_length + 1);
            return;
        }
    }
}

/* Writes value as UTF-16LE into out, cut or padded with spaces to width characters. */
static void put_field(const char *value, unsigned char *out, int width)
{
    char utf16[256];
    char *in_cursor = (char *)value, *out_cursor = utf16;
    size_t in_left = strlen(value), out_left = sizeof utf16;
    int length, i;
    iconv_t converter = iconv_open("UTF-16LE", "UTF-8");
    iconv(converter, &in_cursor, &in_left, &out_cursor, &out_left);
    iconv_close(converter);
    length = (int)(sizeof utf16 - out_left) / 2;
    if (length > width)
        length = width;
    memcpy(out, utf16, length * 2);
    for (i = length; i < width; i++)
    {
        out[i * 2] = ' ';
        out[i * 2 + 1] = 0;
    }
}

int SDT_StartFindIDCard(int port, unsigned char *mana_info, int if_open)
{
    FILE *card = fopen(card_path(), "r");
    (void)port; (void)mana_info; (void)if_open;
    if (card == NULL)
        return 0x80;
    fclose(card);
    return 0x9F;
}

int SDT_SelectIDCard(int port, unsigned char *mana_msg, int if_open)
{
    (void)port; (void)mana_msg; (void)if_open;
    return 0x90;
}

int SDT_ReadBaseMsg(int port, unsigned char *ch_msg, unsigned int *ch_msg_length,
    unsigned char *ph_msg, unsigned int *ph_msg_length, int if_open)
{
    char value[256], photo_path[1024];
    const char *slash;
    unsigned int offset = 0;
    int i;
    FILE *photo, *card = fopen(card_path(), "r");
    (void)port; (void)if_open;
    if (card == NULL)
        return 0x41;
    if (*ch_msg_length < TEXT_SIZE || *ph_msg_length < PHOTO_MAX)
    {
        fclose(card);
        return 0x41;
    }
    for (i = 0; i < FIELD_COUNT; i++)
    {
        card_value(card, field_keys[i], value, sizeof value);
        put_field(value, ch_msg + offset, field_widths[i]);
        offset += field_widths[i] * 2;
    }
    put_field("", ch_msg + offset, (TEXT_SIZE - offset) / 2);
    *ch_msg_length = TEXT_SIZE;

    *ph_msg_length = 0;
    card_value(card, "photo", value, sizeof value);
    fclose(card);
    slash = strrchr(card_path(), '/');
    snprintf(photo_path, sizeof photo_path, "%.*s%s", slash == NULL ? 0 : (int)(slash - card_path() + 1), card_path(), value);
    photo = value[0] == '\0' ? NULL : fopen(photo_path, "rb");
    if (photo != NULL)
    {
        *ph_msg_length = (unsigned int)fread(ph_msg, 1, PHOTO_MAX, photo);
        fclose(photo);
    }
    return 0x90;
}
