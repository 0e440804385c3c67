#include "engine.h"
#include "game.h"
#include "version.h"

int main()
{
	game_run();
	return 0;
}
