#pragma once

#include "engine.h"

void game_run();
