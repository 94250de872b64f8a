/*
 * Holds one formula image from the formula page (id, image data and LaTeX source) and turns its
 * image into a bare base64 payload. Failures are not thrown: they are published as error messages
 * through the shared event aggregator.
 */
using Infrastucture;
using EventNames = Infrastucture.EventNames;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 图片数据
    /// </summary>
    public class FormulaData
    {
        /// <summary>
        /// 图片id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 图片base64数据
        /// </summary>
        public string image { get; set; }
        /// <summary>
        /// latex代码
        /// </summary>
        public string latex { get; set; }
        /// <summary>
        /// 插入公式图片base64数据，此时丢弃前置信息
        /// </summary>
        public string GetValidBase64()
        {
            try
            {
                if (string.IsNullOrEmpty(this.image))
                {
                    return null;
                }
                // For "data:image/png;base64,AAA" the marker is at index 15, so the payload starts
                // at 15 + 7 = 22, just past the comma; without the marker the whole string is
                // kept.
                int index = this.image.IndexOf("base64");
                string base64 = this.image;
                //如果存在base64
                if (index != -1)
                {
                    //+7 base64,
                    int validIndex = index + 7;
                    base64 = base64.Substring(validIndex);
                }
                // Overwrites image, so anything reading it later sees the stripped payload rather
                // than the original string.
                image = base64;
                return base64;
            }
            catch (System.Exception ex)
            {
                EventNames.TrackedMessage message = new EventNames.TrackedMessage("get vaild base64 data error！", EventNames.MessageType.Error, ex);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EventNames.SendMessageEvent>().Publish(message);
            }
            return null;
        }
    }
}
