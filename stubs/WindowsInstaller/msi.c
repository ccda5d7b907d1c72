/* Stand-in for the Windows Installer's msi.dll (the A functions beltatraSetup calls), built into
   libmsi.so. It answers from the state file that the msiexec stand-in writes ($MSI_STATE, else
   ~/.msi/products): "P\t<product code>\t<Property>=<value>..." and
   "C\t<product code>\t<component code>\t<key path>" lines. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SUCCESS 0
#define MORE_DATA 234
#define NO_MORE_ITEMS 259
#define UNKNOWN_PRODUCT 1605
#define UNKNOWN_PROPERTY 1608
#define INSTALLSTATE_MOREDATA -3
#define INSTALLSTATE_UNKNOWN -1
#define INSTALLSTATE_LOCAL 3

/* Copies into line the index-th line of the given kind whose second field is product (any when
   NULL) and whose third field is third (any when NULL); returns 0 when there is none. */
static int find(char kind, int index, const char *product, const char *third, char *line, size_t size)
{
	char path[4096];
	const char *state = getenv("MSI_STATE");
	if (!state) {
		snprintf(path, sizeof path, "%s/.msi/products", getenv("HOME"));
		state = path;
	}
	FILE *f = fopen(state, "r");
	if (!f)
		return 0;
	int found = 0;
	while (!found && fgets(line, size, f)) {
		line[strcspn(line, "\r\n")] = 0;
		char *code = line + 2, *rest = strchr(code, '\t');
		size_t n = rest ? (size_t)(rest - code) : strlen(code);
		if (line[0] != kind || (product && (strlen(product) != n || strncmp(code, product, n))))
			continue;
		if (third && (!rest || strncmp(rest + 1, third, strlen(third)) || rest[1 + strlen(third)] != '\t'))
			continue;
		found = index-- == 0;
	}
	fclose(f);
	return found;
}

/* Copies value (up to the next tab) into buf, MSI style: *pcch is the room in, the length out. */
static uint32_t answer(const char *value, char *buf, uint32_t *pcch)
{
	uint32_t n = strcspn(value, "\t");
	uint32_t room = *pcch;
	*pcch = n;
	if (n >= room)
		return MORE_DATA;
	memcpy(buf, value, n);
	buf[n] = 0;
	return SUCCESS;
}

static uint32_t enumerate(char kind, int32_t index, int field, char *buf)
{
	char line[4096];
	if (!find(kind, index, NULL, NULL, line, sizeof line))
		return NO_MORE_ITEMS;
	char *value = line + 2;
	while (field-- > 1)
		value = strchr(value, '\t') + 1;
	uint32_t room = 39;
	return answer(value, buf, &room);
}

uint32_t MsiEnumProductsA(int32_t index, char *productCode)
{
	return enumerate('P', index, 1, productCode);
}

uint32_t MsiEnumComponentsA(int32_t index, char *componentCode)
{
	return enumerate('C', index, 2, componentCode);
}

uint32_t MsiGetProductInfoA(const char *product, const char *property, char *buf, int32_t *pcch)
{
	char line[4096], key[256];
	if (!find('P', 0, product, NULL, line, sizeof line))
		return UNKNOWN_PRODUCT;
	snprintf(key, sizeof key, "\t%s=", property);
	char *value = strstr(line, key);
	if (!value)
		return UNKNOWN_PROPERTY;
	return answer(value + strlen(key), buf, (uint32_t *)pcch);
}

int32_t MsiGetComponentPathA(const char *product, const char *component, char *buf, uint32_t *pcch)
{
	char line[4096];
	if (!find('C', 0, product, component, line, sizeof line))
		return INSTALLSTATE_UNKNOWN;
	const char *path = line + 2 + strlen(product) + 1 + strlen(component) + 1;
	return answer(path, buf, pcch) == SUCCESS ? INSTALLSTATE_LOCAL : INSTALLSTATE_MOREDATA;
}
