/*
 * advapi32 的替身（plain stand-in）：这台机器没有 Windows 的注册表，
 * 这里只给出 RegKey 声明的六个注册表函数，让 Mono 下的调用能够运行。
 * 注册项保存为当前目录下 registry 文件夹中的文件夹，值保存为文件：
 * 每个根键一个文件夹（以根键的数值命名），子键中的每个 "\" 是一层文件夹。
 * 返回值是 Windows 的错误码。编译：cc -shared -fPIC -o libadvapi32.so advapi32.c
 */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define HIVE_FIRST 0x80000000u
#define HIVE_LAST 0x800000FFu

static char **keys;    /* 打开的键的路径，句柄是下标加一 */
static size_t keyCount;

/* 句柄对应的文件夹：根键的数值代表根键本身，其余是打开的键 */
static const char *handle_path(uintptr_t h, char *buf, size_t size)
{
    if (h >= HIVE_FIRST && h <= HIVE_LAST)
    {
        snprintf(buf, size, "registry/%u", (unsigned)h);
        return buf;
    }
    if (h >= 1 && h <= keyCount && keys[h - 1] != NULL)
    {
        return keys[h - 1];
    }
    return NULL;
}

/* 拼出子键的路径，子键中的 "\" 换成 "/" */
static char *sub_path(const char *base, const char *sub)
{
    size_t len = strlen(base) + (sub ? strlen(sub) : 0) + 2;
    char *path = malloc(len);
    snprintf(path, len, sub && *sub ? "%s/%s" : "%s", base, sub);
    for (char *p = path + strlen(base); *p; p++)
    {
        if (*p == '\\')
        {
            *p = '/';
        }
    }
    return path;
}

/* 句柄下子键的路径；句柄没有打开时为 NULL */
static char *key_path(uintptr_t h, const char *sub)
{
    char base[32];
    const char *key = handle_path(h, base, sizeof base);
    return key != NULL ? sub_path(key, sub) : NULL;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static uintptr_t new_handle(char *path)
{
    keys = realloc(keys, (keyCount + 1) * sizeof(char *));
    keys[keyCount++] = path;
    return keyCount;
}

/* 删除 path 下的一切；keepSelf 为 0 时连 path 本身一起删除 */
static void remove_tree(const char *path, int keepSelf)
{
    DIR *dir = opendir(path);
    if (dir != NULL)
    {
        struct dirent *entry;
        while ((entry = readdir(dir)) != NULL)
        {
            if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
            {
                char *child = sub_path(path, entry->d_name);
                remove_tree(child, 0);
                free(child);
            }
        }
        closedir(dir);
    }
    if (!keepSelf)
    {
        remove(path);
    }
}

static int has_subkey(const char *path)
{
    DIR *dir = opendir(path);
    struct dirent *entry;
    int found = 0;
    while (!found && (entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
        {
            char *child = sub_path(path, entry->d_name);
            found = is_dir(child);
            free(child);
        }
    }
    closedir(dir);
    return found;
}

int RegCreateKeyEx(int hKey, const char *lpSubKey, int Reserved, const char *lpClass, int dwOptions,
    int samDesired, void *lpSecurityAttributes, uintptr_t *phkResult, int *lpdwDisposition)
{
    char *path = key_path((uint32_t)hKey, lpSubKey);
    *lpdwDisposition = is_dir(path) ? 2 : 1;
    for (char *p = strchr(path, '/'); ; p = strchr(p + 1, '/'))
    {
        if (p != NULL)
        {
            *p = '\0';
        }
        if (mkdir(path, 0755) != 0 && errno != EEXIST)
        {
            free(path);
            return ERROR_ACCESS_DENIED;
        }
        if (p == NULL)
        {
            break;
        }
        *p = '/';
    }
    *phkResult = new_handle(path);
    return ERROR_SUCCESS;
}

int RegOpenKeyEx(int hKey, const char *lpSubKey, int dwOptions, int samDesired, uintptr_t *phkResult)
{
    char *path = key_path((uint32_t)hKey, lpSubKey);
    if (!is_dir(path))
    {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    *phkResult = new_handle(path);
    return ERROR_SUCCESS;
}

int RegSetValueEx(uintptr_t hKey, const char *lpValueName, int Reserved, int dwType,
    const unsigned char *lpData, int cbData)
{
    /* 默认值没有名字，像 .reg 文件那样记作 "@" */
    char *path = key_path(hKey, lpValueName && *lpValueName ? lpValueName : "@");
    if (path == NULL)
    {
        return ERROR_INVALID_HANDLE;
    }
    FILE *file = fopen(path, "wb");
    free(path);
    if (file == NULL)
    {
        return ERROR_ACCESS_DENIED;
    }
    fwrite(lpData, 1, cbData, file);
    fclose(file);
    return ERROR_SUCCESS;
}

int RegDeleteKey(uintptr_t hKey, const char *lpSubKey)
{
    char *path = key_path(hKey, lpSubKey);
    if (path == NULL)
    {
        return ERROR_INVALID_HANDLE;
    }
    int result = ERROR_SUCCESS;
    if (!is_dir(path))
    {
        result = ERROR_FILE_NOT_FOUND;
    }
    else if (has_subkey(path))
    {
        result = ERROR_ACCESS_DENIED;
    }
    else
    {
        remove_tree(path, 0);
    }
    free(path);
    return result;
}

int RegDeleteTree(uintptr_t hKey, const char *lpSubkey)
{
    char *path = key_path(hKey, lpSubkey);
    if (path == NULL)
    {
        return ERROR_INVALID_HANDLE;
    }
    int result = is_dir(path) ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
    if (result == ERROR_SUCCESS)
    {
        remove_tree(path, lpSubkey == NULL);
    }
    free(path);
    return result;
}

int RegCloseKey(uintptr_t hKey)
{
    if (hKey < 1 || hKey > keyCount || keys[hKey - 1] == NULL)
    {
        return ERROR_INVALID_HANDLE;
    }
    free(keys[hKey - 1]);
    keys[hKey - 1] = NULL;
    return ERROR_SUCCESS;
}
