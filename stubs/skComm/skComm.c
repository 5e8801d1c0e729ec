/*
 * Stand-in for skComm.dll, the client of the medical-alliance card centre, which cannot be had here.
 * Built with gcc into libskComm.so, where Mono finds it for "skComm.dll". It answers from the centre's
 * register of residents: a plain text file whose path is the environment variable SKCOMM_REGISTER
 * (default skComm.register.txt). One resident a line, fields separated by '|':
 *   card|name|gender|certificate type|certificate number|birth (yyyyMMdd)|medical property|home phone|mobile|address
 * Empty lines and lines starting with '#' are skipped. One session at a time: startSKComm fails while a
 * session is open and stopSKComm fails when none is.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define LINE_MAX_LEN 2048
#define FIELD_COUNT 10

/* Widths in bytes of the fields of the personal-information reply after the card number. */
static const int reply_widths[FIELD_COUNT] = { 0, 32, 1, 2, 32, 8, 20, 24, 20, 128 };

static const char *register_path(void)
{
    const char *path = getenv("SKCOMM_REGISTER");
    return path != NULL && *path != '\0' ? path : "skComm.register.txt";
}

/* Copies the field at offset/width of the request into out, without the padding spaces. */
static void request_field(const char *request, int offset, int width, char *out)
{
    int length = width;
    memcpy(out, request + offset, width);
    while (length > 0 && out[length - 1] == ' ')
        length--;
    out[length] = '\0';
}

/* Splits a register line at '|' in place; returns the number of fields. */
static int split_line(char *line, char *fields[FIELD_COUNT])
{
    int count = 0;
    char *cursor = line;
    line[strcspn(line, "\r\n")] = '\0';
    while (count < FIELD_COUNT)
    {
        fields[count++] = cursor;
        cursor = strchr(cursor, '|');
        if (cursor == NULL)
            break;
        *cursor++ = '\0';
    }
    return count;
}

/* Finds the card in the register; on success fills line and fields and returns 1. */
static int find_resident(const char *card, char line[LINE_MAX_LEN], char *fields[FIELD_COUNT])
{
    FILE *file = fopen(register_path(), "r");
    if (file == NULL)
        return 0;
    while (fgets(line, LINE_MAX_LEN, file) != NULL)
    {
        if (line[0] == '#' || line[0] == '\n' || line[0] == '\r')
            continue;
        if (split_line(line, fields) == FIELD_COUNT && strcmp(fields[0], card) == 0)
        {
            fclose(file);
            return 1;
        }
    }
    fclose(file);
    return 0;
}

/* Rewrites the register with the resident of old_card under new_card. */
static int move_resident(const char *old_card, const char *new_card)
{
    char line[LINE_MAX_LEN];
    char *content = NULL;
    size_t size = 0;
    size_t old_length = strlen(old_card);
    FILE *out = open_memstream(&content, &size);
    FILE *file = fopen(register_path(), "r");
    if (file == NULL || out == NULL)
        return -1;
    while (fgets(line, LINE_MAX_LEN, file) != NULL)
    {
        if (strncmp(line, old_card, old_length) == 0 && line[old_length] == '|')
            fprintf(out, "%s%s", new_card, line + old_length);
        else
            fputs(line, out);
    }
    fclose(file);
    fclose(out);
    file = fopen(register_path(), "w");
    if (file == NULL)
    {
        free(content);
        return -1;
    }
    fwrite(content, 1, size, file);
    fclose(file);
    free(content);
    return 0;
}

static int reply(const char *text, char *output, int output_length)
{
    int length = (int)strlen(text);
    if (length > output_length)
        length = output_length;
    memcpy(output, text, length);
    output[length] = '\0';
    return 0;
}

static int fail(const char *message, char *output, int output_length)
{
    reply(message, output, output_length);
    return -1;
}

static int session_open = 0;

int startSKComm(void)
{
    if (session_open)
        return -1;
    session_open = 1;
    return 0;
}

int stopSKComm(void)
{
    if (!session_open)
        return -1;
    session_open = 0;
    return 0;
}

int QuerySKInfo(char *input, int input_length, char *output, int output_length)
{
    char line[LINE_MAX_LEN];
    char *fields[FIELD_COUNT];
    char card[65], new_card[65], text[512];
    int length = input == NULL ? 0 : (int)strlen(input);

    if (length != input_length)
        return fail("请求长度不符", output, output_length);

    if (length == 84 && strncmp(input, "0001", 4) == 0)
    {
        char *cursor = text;
        int i;
        request_field(input, 4, 64, card);
        if (!find_resident(card, line, fields))
            return reply("0001", output, output_length);
        cursor += sprintf(cursor, "0000");
        for (i = 1; i < FIELD_COUNT; i++)
        {
            int field_length = (int)strlen(fields[i]);
            if (field_length > reply_widths[i])
                field_length = reply_widths[i];
            memcpy(cursor, fields[i], field_length);
            memset(cursor + field_length, ' ', reply_widths[i] - field_length);
            cursor += reply_widths[i];
        }
        *cursor = '\0';
        return reply(text, output, output_length);
    }

    if (length == 164 && strncmp(input, "0002", 4) == 0)
    {
        const char *result = "000000";
        request_field(input, 4, 64, card);
        request_field(input, 84, 64, new_card);
        if (!find_resident(card, line, fields))
            result = "000101";
        else if (find_resident(new_card, line, fields))
            result = "000102";
        else if (move_resident(card, new_card) != 0)
            return fail("医联卡登记簿无法写入", output, output_length);
        sprintf(text, "%-164s", result);
        return reply(text, output, output_length);
    }

    return fail("无法识别的请求", output, output_length);
}
