#include "game.h"
#include "version.h"
#include "engine_internal.h"
#include <engine.h>
#include "zlib.h"
#include "generated/strings.h"
#include "settings.h"

void game_run()
{
	engine_frame = GAME_VERSION;
	engine_start();
}
