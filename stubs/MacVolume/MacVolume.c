/*
 * Stand-in for the native Mac-volume reader that the program imports as "MacVolume". The volume is
 * the disk's folder; a file is found by its Mac path under it; the label is the folder's name; "has
 * user files" means an entry at the volume's top that is neither a manifest item nor hidden (a name
 * starting with '.'). Results are HRESULTs: 0 for success, negative for a failure.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define E_INVALIDARG ((int)0x80070057)

typedef struct { char *root; } mac_volume;
typedef struct { FILE *file; long long size; } mac_file;

int OpenMacVolume(const char *path, long long offset, long long size, mac_volume **volume)
{
	struct stat st;
	*volume = NULL;
	if (path == NULL || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
		return E_FAIL;
	*volume = malloc(sizeof(mac_volume));
	(*volume)->root = strdup(path);
	return S_OK;
}

int CloseMacVolume(mac_volume *volume)
{
	if (volume == NULL)
		return E_INVALIDARG;
	free(volume->root);
	free(volume);
	return S_OK;
}

int OpenMacFile(mac_volume *volume, const char *path, mac_file **file)
{
	struct stat st;
	char *full;
	*file = NULL;
	if (volume == NULL || path == NULL)
		return E_INVALIDARG;
	full = malloc(strlen(volume->root) + strlen(path) + 2);
	sprintf(full, "%s/%s", volume->root, path[0] == '/' ? path + 1 : path);
	if (stat(full, &st) == 0 && S_ISREG(st.st_mode)) {
		FILE *f = fopen(full, "rb");
		if (f != NULL) {
			*file = malloc(sizeof(mac_file));
			(*file)->file = f;
			(*file)->size = st.st_size;
		}
	}
	free(full);
	return *file != NULL ? S_OK : E_FAIL;
}

int CloseMacFile(mac_file *file)
{
	if (file == NULL)
		return E_INVALIDARG;
	fclose(file->file);
	free(file);
	return S_OK;
}

int GetMacFileSize(mac_file *file, long long *size)
{
	if (file == NULL)
		return E_INVALIDARG;
	*size = file->size;
	return S_OK;
}

int ReadMacFile(mac_file *file, void *buffer, long long offset, int length, int *bytesRead)
{
	*bytesRead = 0;
	if (file == NULL || fseeko(file->file, offset, SEEK_SET) != 0)
		return E_INVALIDARG;
	*bytesRead = (int)fread(buffer, 1, length, file->file);
	return S_OK;
}

/* The label is handed back in memory that the caller's marshaller frees. */
int GetVolumeLabel(mac_volume *volume, char **label)
{
	const char *name;
	*label = NULL;
	if (volume == NULL)
		return E_INVALIDARG;
	name = strrchr(volume->root, '/');
	*label = strdup(name != NULL && name[1] != '\0' ? name + 1 : volume->root);
	return S_OK;
}

/* A manifest item names a top entry by its first path component, with or without a leading '/'. */
static int is_manifest_item(const char *name, const char **items, int count)
{
	for (int i = 0; i < count; i++) {
		const char *item = items[i];
		size_t length;
		if (item == NULL)
			continue;
		while (*item == '/')
			item++;
		length = strcspn(item, "/");
		if (length == strlen(name) && strncmp(item, name, length) == 0)
			return 1;
	}
	return 0;
}

int GetVolumeHasUserFiles(mac_volume *volume, const char **manifestItems, int count, int *hasUserFiles)
{
	DIR *dir;
	struct dirent *entry;
	*hasUserFiles = 0;
	if (volume == NULL || (dir = opendir(volume->root)) == NULL)
		return E_FAIL;
	while ((entry = readdir(dir)) != NULL) {
		if (entry->d_name[0] != '.' && !is_manifest_item(entry->d_name, manifestItems, count)) {
			*hasUserFiles = 1;
			break;
		}
	}
	closedir(dir);
	return S_OK;
}
