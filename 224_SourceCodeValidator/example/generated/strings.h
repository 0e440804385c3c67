#pragma once

#define TEXT_HELLO "hello"
