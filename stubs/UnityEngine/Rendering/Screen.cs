// Stand-in for Unity's UnityEngine.Screen: a window of a fixed size that keeps the resolution and mode it is given.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        private static readonly Resolution[] _resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        private static int _width;
        private static int _height;
        private static int _refreshRate;

        static Screen()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        private static void Reset()
        {
            _width = 1920;
            _height = 1080;
            _refreshRate = 60;
            fullScreen = true;
        }

        public static int width => _width;
        public static int height => _height;
        public static bool fullScreen { get; set; }

        /// <summary>The modes the display offers, smallest first.</summary>
        public static Resolution[] resolutions => (Resolution[])_resolutions.Clone();

        public static Resolution currentResolution => new Resolution { width = _width, height = _height, refreshRate = _refreshRate };
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // Takes effect at once, so width and height read back the new size right away; in
            // Unity the switch happens when the current frame ends.
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            if (preferredRefreshRate > 0) _refreshRate = preferredRefreshRate;
            fullScreen = fullscreen;
        }
    }
}
