-- Creates a rig in Morpheme Connect from the rig file named by ANIMPATH, with the trajectory bone
-- named by TRAJECTORYBONENAME.
local animPath = os.getenv("ANIMPATH")
local trajectoryBone = os.getenv("TRAJECTORYBONENAME")
print("create_rig: " .. animPath .. " trajectory " .. trajectoryBone)
