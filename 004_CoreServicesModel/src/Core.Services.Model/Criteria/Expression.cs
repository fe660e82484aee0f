/*
 * Static factory for building criteria trees without calling constructors, plus MultiLike, which
 * turns one search text with '|' and '&' separators into a chain of Like criteria joined by Or and
 * And.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Ellenia.Core.Services.Model.Criteria
{
    public class Expression 
    {
        public static Eq Eq(string propertyName, object value)
        {            
            return new Eq(propertyName, value);
        }
        
        public static Ge Ge(string propertyName, object value)
        {            
            return new Ge(propertyName, value);            
        }
        
        public static Gt Gt(string propertyName, object value)
        {            
            return new Gt(propertyName, value);
            
        }
        
        public static Le Le(string propertyName, object value)
        {            
            return new Le(propertyName, value);
            
        }

        public static Lt Lt(string propertyName, object value)
        {            
            return new Lt(propertyName, value);
            
        }
        
        public static Like Like(string propertyName, object value)
        {                     
            return new Like(propertyName, value);
            
        }

        public static ICriterion MultiLike(string property, string value)
        {
            // Terms and separators are taken in order, so the i-th separator sits between term i
            // and term i+1; consecutive separators leave an empty term that becomes "%%".
            var criteria = value.Split('|', '&');
            var sepChars = value.Where(x => x == '|' || x == '&').ToArray();
            // Each term is wrapped in % on both sides, so it matches anywhere in the property
            // value.
            ICriterion result = Like(property, "%" + criteria.First() + "%");
            int i = 0;
            foreach (var criterion in criteria.Skip(1))
            {
                // Each new term wraps the result so far, which groups from the left: "a|b&c" gives
                // And(Like %c%, Or(Like %b%, Like %a%)), meaning (a or b) and c.
                result = sepChars[i++] == '|'
                    ? (ICriterion)Or(Like(property, "%" + criterion + "%"), result)
                    : And(Like(property, "%" + criterion + "%"), result);
            }
            return result;
        }
        
        public static In In(string propertyName, ICollection values)
        {            
            return new In(propertyName, values);
        }

        public static Not Not(ICriterion expression)
        {            
            return new Not(expression);
        }

        public static IsNull IsNull(string propertyName)
        {            
            return new IsNull(propertyName);
        }

        public static IsNotNull IsNotNull(string propertyName)
        {            
            return new IsNotNull(propertyName);
        }

        public static Or Or(ICriterion lhs, ICriterion rhs)
        {            
            return new Or(lhs, rhs);
        }

        public static And And(ICriterion lhs, ICriterion rhs)
        {            
            return new And(lhs, rhs);
        }        
    }
}
