/*
 * Carries one text message to InfoEventHander and LogEventHander subscribers.
 */
using System;

namespace 加密大宝包.BLL
{
    public class InfoArgs:EventArgs
    {
        public string infoText;
        public InfoArgs(string infoText)
        {
            this.infoText = infoText;
        }
    }
}
