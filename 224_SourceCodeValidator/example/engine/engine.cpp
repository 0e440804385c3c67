#include "engine.h"
#include "engine_internal.h"
#include <stdio.h>

int engine_frame = 0;

void engine_start()
{
	printf("engine %d\n", engine_frame);
}
