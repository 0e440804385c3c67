#pragma once

#define GAME_VERSION 3
