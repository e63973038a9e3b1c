/*
 * Steps through the frames of an animated image one at a time, either wrapping back to the first
 * frame or bouncing back and forth, and returns each frame as a separate image.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Jalveza.TemplateBuilder.GUI
{
    public class GifImage
    {
        private readonly Image _gifImage;
        private readonly FrameDimension _dimension;
        private readonly int _frameCount;
        private bool _reverse;
        /// <summary>
        /// Starts at -1 so that the first GetNextFrame call lands on frame 0.
        /// </summary>
        private int _currentFrame = -1;
        private int _step = 1;

        public GifImage(Image image)
        {
            this._gifImage = image;
            this._dimension = new FrameDimension(_gifImage.FrameDimensionsList[0]);
            this._frameCount = _gifImage.GetFrameCount(_dimension);
        }

        public bool ReverseAtEnd
        {
            get { return this._reverse; }
            set { this._reverse = value; }
        }

        public Image GetNextFrame()
        {
            _currentFrame += _step;
            // With ReverseAtEnd set and 4 frames, the sequence is 0,1,2,3,3,2,1,0,0,1. Stepping
            // past either end flips the direction and lands back on the end frame, so each end
            // frame shows twice; without ReverseAtEnd the index wraps to 0.
            if (_currentFrame >= _frameCount || _currentFrame < 0)
            {
                if (_reverse)
                {
                    _step *= -1;
                    _currentFrame += _step;
                }
                else
                {
                    _currentFrame = 0;
                }
            }
            return GetFrame(_currentFrame);
        }

        public Image GetFrame(int index)
        {
            _gifImage.SelectActiveFrame(_dimension, index);
            // The frame is selected on the shared source image, and a clone of it is returned.
            return (Image)_gifImage.Clone();
        }
    }
}
