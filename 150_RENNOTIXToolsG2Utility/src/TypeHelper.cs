/*
 * Produces a starting value for a type: fixed answers for string, object and Matrix43, and
 * otherwise a new instance from the parameterless constructor. A FixedList also gets its fixed
 * number of elements, each made by calling this method again for the element type.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility.Collections;
using System.Collections;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public static class TypeHelper
    {
        public static object GetDefaultValue(Type type)
        {
            if(type == typeof(string))      {   return "";                  }
            if(type == typeof(object))      {   return null;                }
            if(type == typeof(Matrix43))    {    return Matrix43.Identity;  }

            try
            {
                var obj = Activator.CreateInstance(type);
                var objType = obj.GetType();

                //Instantiate any fixed lists for the items if the 
                //static size is expected
                if(objType.IsGenericType && objType.GetGenericTypeDefinition() == typeof(FixedList<,>))
                {
                    // The list's second type argument is instantiated only to read its Size, which
                    // is the number of default elements added.
                    var listSize = Activator.CreateInstance(objType.GetGenericArguments()[1]);
                    var sze = (listSize as IHasSize);
                    var elty = objType.GetGenericArguments()[0];
                    var lst = (IList)obj;

                    for(int qi = 0; qi < sze.Size; qi++)
                    {
                        lst.Add(GetDefaultValue(elty));
                    }
                }

                return obj;
            }
            catch(MissingMethodException e)
            {               
                G2Debug.Fail(string.Format("Unable to get default value for type: {0}\n type is possibly missing a default constructor.\n{1}", type.Name, e.ToString()));
            }

            return null;
        }
    }
}
