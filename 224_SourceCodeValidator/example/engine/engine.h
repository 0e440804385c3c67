#pragma once

void engine_start();
