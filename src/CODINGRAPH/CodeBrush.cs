/*
 * Supplies shared solid brushes for syntax colouring, looked up by token class name.
 */
using System.Collections.Generic;
using System.Drawing;

namespace CODINGRAPH
{
    public static class CodeBrush
    {
        /// <summary>
        /// Fills the table on the first call, which it detects by an empty dictionary. Every call
        /// returns the same SolidBrush instance for a given name, so that brush is shared by all
        /// callers. A name not in the table throws KeyNotFoundException.
        /// </summary>
        public static  SolidBrush GetBrush(string name)
        {
            if(items.Count==0)
                init();
            return items[name];
        }
        
        /// <summary>
        /// Keys match case-sensitively under the default comparer. "var" and "alpha" share one
        /// colour but are separate brush objects.
        /// </summary>
        private static Dictionary<string,SolidBrush> items= new Dictionary<string,SolidBrush>();
        
        private static void init()
        {            
            items.Add("unused", new SolidBrush(Color.FromArgb(128, 128, 128)));
            items.Add("pragma", new SolidBrush(Color.FromArgb(220, 240, 220)));
            items.Add("string", new SolidBrush(Color.FromArgb(233, 161, 128)));
            
            items.Add("comment", new SolidBrush(Color.FromArgb(87, 106, 74)));
            items.Add("keyword", new SolidBrush(Color.FromArgb(216, 160, 223)));
            items.Add("operator",new SolidBrush(Color.FromArgb(180, 180, 180)));
            items.Add("default", new SolidBrush(Color.FromArgb(220, 220, 220)));
            items.Add("var", new SolidBrush(Color.FromArgb(112, 207, 254)));
            items.Add("alpha", new SolidBrush(Color.FromArgb(112, 207, 254)));
            items.Add("digital", new SolidBrush(Color.FromArgb(156, 206, 128)));
            items.Add("datatype", new SolidBrush(Color.FromArgb(64, 148, 214)));
            items.Add("function", new SolidBrush(Color.FromArgb( 214, 214, 128)));
            items.Add("reversed", new SolidBrush(Color.FromArgb(78, 201, 163)));
        }

    }
}
