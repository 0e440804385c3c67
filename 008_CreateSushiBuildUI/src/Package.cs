using System;
using System.Collections.Generic;

namespace CreateSushiBuildUI
{
    /// <summary>
    /// One resource package of a preset: the scenes it is built from, in order.
    /// </summary>
    public class Package
    {
        private readonly List<String> scenes = new List<String>();

        public void addScene(String scene)
        {
            scenes.Add(scene);
        }

        public List<String> getScenes()
        {
            return scenes;
        }
    }
}
