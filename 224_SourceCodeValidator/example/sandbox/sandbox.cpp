#include "scratch.h"

int sandbox_value = 1;
