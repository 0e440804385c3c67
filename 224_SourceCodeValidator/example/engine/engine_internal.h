#pragma once

extern int engine_frame;
