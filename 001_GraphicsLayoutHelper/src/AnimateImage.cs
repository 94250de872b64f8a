using System;
using System.Drawing;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 动画图片：逐帧播放一张GIF动画
    /// </summary>
    public class AnimateImage
    {
        public AnimateImage(Image image)
        {
            Image = image;
        }

        /// <summary>
        /// The image, on its current frame. Frames are switched under a lock on it, so a painter
        /// that locks it too never draws half a frame change.
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// Raised after each frame change, on ImageAnimator's timer thread.
        /// </summary>
        public event EventHandler OnFrameChanged;

        /// <summary>
        /// 开始播放. An image with one frame does not animate and raises nothing.
        /// </summary>
        public void Play()
        {
            ImageAnimator.Animate(Image, FrameChanged);
        }

        private void FrameChanged(object sender, EventArgs e)
        {
            lock (Image)
            {
                ImageAnimator.UpdateFrames(Image);
            }
            OnFrameChanged?.Invoke(this, e);
        }
    }
}
