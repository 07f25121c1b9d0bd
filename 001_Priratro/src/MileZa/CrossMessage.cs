/*
 * A lazily created single instance that forwards long and short alerts to the platform IMessage
 * implementation, which DependencyService resolves on every call.
 */
using MileZa.Interfaces;
using Xamarin.Forms;

namespace MileZa
{
    public class CrossMessage : IMessage
    {
        private static CrossMessage instance = null;

        public static CrossMessage Current
        {
            get
            {
                if (instance == null)
                {
                    instance = new CrossMessage();
                }
                return instance;
            }
        }

        public void LongAlert(string message)
        {
            DependencyService.Get<IMessage>().LongAlert(message);
        }

        public void ShortAlert(string message)
        {
            DependencyService.Get<IMessage>().ShortAlert(message);
        }
    }
}
