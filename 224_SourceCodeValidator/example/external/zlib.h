#pragma once

#include "zconf.h"
