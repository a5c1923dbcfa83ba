/*
 * Stand-in for Windows' msi.dll: the functions that ObroVik.MSI.MsiInterop declares, handing on
 * to libmsi (msitools). Mono maps "msi.dll" here through ObroVik.dll.config. Strings come and go
 * as UTF-16, as with the W functions of msi.dll. Handles are the libmsi objects themselves.
 */
#include <stdint.h>
#include <string.h>
#include <libmsi.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_OPEN_FAILED 110
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_FUNCTION_FAILED 1627
#define MSI_NULL_INTEGER ((int)0x80000000)

#define VT_EMPTY 0
#define VT_I2 2
#define VT_I4 3
#define VT_LPSTR 30
#define VT_FILETIME 64

typedef uint16_t wchar16;
typedef struct { uint32_t low, high; } filetime;

static char *to_utf8(const wchar16 *s)
{
	return s ? g_utf16_to_utf8(s, -1, NULL, NULL, NULL) : NULL;
}

/* Copies text into a buffer of *cch characters the way msi.dll does: on success *cch is the
 * length without the terminator; when the buffer is too small, ERROR_MORE_DATA and the length. */
static uint32_t put_string(const char *text, wchar16 *buf, uint32_t *cch)
{
	glong len = 0;
	gunichar2 *w = g_utf8_to_utf16(text ? text : "", -1, NULL, &len, NULL);
	uint32_t size = *cch;
	*cch = (uint32_t)len;
	if (!buf) {
		g_free(w);
		return ERROR_SUCCESS;
	}
	if ((uint32_t)len >= size) {
		if (size > 0) {
			memcpy(buf, w, (size - 1) * sizeof(wchar16));
			buf[size - 1] = 0;
		}
		g_free(w);
		return ERROR_MORE_DATA;
	}
	memcpy(buf, w, (len + 1) * sizeof(wchar16));
	g_free(w);
	return ERROR_SUCCESS;
}

uint32_t MsiOpenDatabaseW(const wchar16 *path, int32_t persist, intptr_t *database)
{
	GError *error = NULL;
	char *p = to_utf8(path);
	LibmsiDatabase *db;
	if (!database)
		return ERROR_INVALID_PARAMETER;
	*database = 0;
	db = libmsi_database_new(p, persist == 0 ? LIBMSI_DB_FLAGS_READONLY : LIBMSI_DB_FLAGS_TRANSACT, NULL, &error);
	g_free(p);
	if (!db) {
		g_clear_error(&error);
		return ERROR_OPEN_FAILED;
	}
	*database = (intptr_t)db;
	return ERROR_SUCCESS;
}

uint32_t MsiGetSummaryInformationW(intptr_t database, const wchar16 *path, uint32_t updateCount, intptr_t *summary)
{
	GError *error = NULL;
	LibmsiSummaryInfo *si;
	if (!summary)
		return ERROR_INVALID_PARAMETER;
	*summary = 0;
	if (!database && path) {
		intptr_t db;
		uint32_t r = MsiOpenDatabaseW(path, 0, &db);
		if (r != ERROR_SUCCESS)
			return r;
		si = libmsi_summary_info_new((LibmsiDatabase *)db, updateCount, &error);
		g_object_unref((gpointer)db);
	}
	else
		si = libmsi_summary_info_new((LibmsiDatabase *)database, updateCount, &error);
	if (!si) {
		g_clear_error(&error);
		return ERROR_FUNCTION_FAILED;
	}
	*summary = (intptr_t)si;
	return ERROR_SUCCESS;
}

uint32_t MsiSummaryInfoGetPropertyW(intptr_t summary, uint32_t property, uint32_t *type, int32_t *value,
	filetime *ft, wchar16 *buf, uint32_t *cch)
{
	GError *error = NULL;
	LibmsiSummaryInfo *si = (LibmsiSummaryInfo *)summary;
	LibmsiPropertyType t;
	uint32_t none = 0;
	if (!si)
		return ERROR_INVALID_HANDLE;
	if (!cch)
		cch = &none;
	t = libmsi_summary_info_get_property_type(si, (LibmsiProperty)property, &error);
	if (error) {
		g_clear_error(&error);
		return ERROR_FUNCTION_FAILED;
	}
	switch (t) {
	case LIBMSI_PROPERTY_TYPE_INT:
		if (type)
			*type = property == LIBMSI_PROPERTY_CODEPAGE ? VT_I2 : VT_I4;
		if (value)
			*value = libmsi_summary_info_get_int(si, (LibmsiProperty)property, NULL);
		return ERROR_SUCCESS;
	case LIBMSI_PROPERTY_TYPE_FILETIME:
		if (type)
			*type = VT_FILETIME;
		if (ft) {
			guint64 t64 = libmsi_summary_info_get_filetime(si, (LibmsiProperty)property, NULL);
			ft->low = (uint32_t)t64;
			ft->high = (uint32_t)(t64 >> 32);
		}
		return ERROR_SUCCESS;
	case LIBMSI_PROPERTY_TYPE_STRING:
		if (type)
			*type = VT_LPSTR;
		return put_string(libmsi_summary_info_get_string(si, (LibmsiProperty)property, NULL), buf, cch);
	default:
		if (type)
			*type = VT_EMPTY;
		if (buf && *cch > 0)
			buf[0] = 0;
		*cch = 0;
		return ERROR_SUCCESS;
	}
}

uint32_t MsiDatabaseOpenViewW(intptr_t database, const wchar16 *query, intptr_t *view)
{
	GError *error = NULL;
	char *q = to_utf8(query);
	LibmsiQuery *v;
	if (!view)
		return ERROR_INVALID_PARAMETER;
	*view = 0;
	if (!database) {
		g_free(q);
		return ERROR_INVALID_HANDLE;
	}
	v = libmsi_query_new((LibmsiDatabase *)database, q, &error);
	g_free(q);
	if (!v) {
		g_clear_error(&error);
		return ERROR_BAD_QUERY_SYNTAX;
	}
	*view = (intptr_t)v;
	return ERROR_SUCCESS;
}

uint32_t MsiViewExecute(intptr_t view, intptr_t record)
{
	GError *error = NULL;
	if (!view)
		return ERROR_INVALID_HANDLE;
	if (!libmsi_query_execute((LibmsiQuery *)view, (LibmsiRecord *)record, &error)) {
		g_clear_error(&error);
		return ERROR_FUNCTION_FAILED;
	}
	return ERROR_SUCCESS;
}

uint32_t MsiViewFetch(intptr_t view, intptr_t *record)
{
	GError *error = NULL;
	LibmsiRecord *r;
	if (!record)
		return ERROR_INVALID_PARAMETER;
	*record = 0;
	if (!view)
		return ERROR_INVALID_HANDLE;
	r = libmsi_query_fetch((LibmsiQuery *)view, &error);
	if (!r) {
		/* The end of the rows comes without an error. */
		uint32_t result = error ? ERROR_FUNCTION_FAILED : ERROR_NO_MORE_ITEMS;
		g_clear_error(&error);
		return result;
	}
	*record = (intptr_t)r;
	return ERROR_SUCCESS;
}

uint32_t MsiRecordGetStringW(intptr_t record, uint32_t field, wchar16 *buf, uint32_t *cch)
{
	const LibmsiRecord *r = (const LibmsiRecord *)record;
	uint32_t result;
	gchar *text;
	if (!r)
		return ERROR_INVALID_HANDLE;
	if (!cch)
		return ERROR_INVALID_PARAMETER;
	if (field > libmsi_record_get_field_count(r) || libmsi_record_is_null(r, field))
		return put_string("", buf, cch);
	text = libmsi_record_get_string(r, field);
	result = put_string(text, buf, cch);
	g_free(text);
	return result;
}

int32_t MsiRecordGetInteger(intptr_t record, uint32_t field)
{
	const LibmsiRecord *r = (const LibmsiRecord *)record;
	if (!r || field > libmsi_record_get_field_count(r) || libmsi_record_is_null(r, field))
		return MSI_NULL_INTEGER;
	return libmsi_record_get_int(r, field);
}

uint32_t MsiViewClose(intptr_t view)
{
	GError *error = NULL;
	if (!view)
		return ERROR_INVALID_HANDLE;
	if (!libmsi_query_close((LibmsiQuery *)view, &error)) {
		g_clear_error(&error);
		return ERROR_FUNCTION_FAILED;
	}
	return ERROR_SUCCESS;
}

uint32_t MsiCloseHandle(intptr_t handle)
{
	if (handle)
		g_object_unref((gpointer)handle);
	return ERROR_SUCCESS;
}

/* The products installed on this machine are those that the registry lists as Windows Installer
 * lists them for Add/Remove Programs: HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\
 * {ProductCode}, read from Mono's file registry (MONO_REGISTRY_PATH, else /etc/mono/registry).
 * VersionString is that key's DisplayVersion; any other product is unknown. */
uint32_t MsiGetProductInfoW(const wchar16 *product, const wchar16 *property, wchar16 *buf, uint32_t *cch)
{
	if (!product || !property)
		return ERROR_INVALID_PARAMETER;
	char *code = to_utf8(product), *name = to_utf8(property), *text = NULL, *value = NULL;
	char *key = g_ascii_strdown(code, -1);
	const char *root = g_getenv("MONO_REGISTRY_PATH");
	char *file = g_build_filename(root ? root : "/etc/mono/registry", "LocalMachine", "software", "microsoft",
		"windows", "currentversion", "uninstall", key, "values.xml", NULL);
	uint32_t r = ERROR_UNKNOWN_PRODUCT;
	if (g_file_get_contents(file, &text, NULL, NULL)) {
		r = ERROR_UNKNOWN_PROPERTY;
		const char *start = strcmp(name, "VersionString") == 0 ? strstr(text, "<value name=\"DisplayVersion\" type=\"string\">") : NULL;
		if (start) {
			start = strchr(start, '>') + 1;
			const char *end = strstr(start, "</value>");
			value = end ? g_strndup(start, end - start) : NULL;
		}
		if (value)
			r = put_string(value, buf, cch);
	}
	g_free(code); g_free(name); g_free(key); g_free(file); g_free(text); g_free(value);
	return r;
}
