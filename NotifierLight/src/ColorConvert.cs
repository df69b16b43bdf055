/*
 * Declares a TypeConverter subclass whose only member is an empty constructor.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace NotifierLight
{
    public class ColorConvert : TypeConverter
    {
        public ColorConvert()
        {
        }
    }
}
