using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseLibrary
{
    public class ParameterArray : System.Collections.IEnumerable
    {
        List<Parameter> parameterList = new List<Parameter>();

        /// <summary>
        /// Creates an empty list
        /// </summary>
        public ParameterArray()
        {
            parameterList = new List<Parameter>();
        }
        /// <summary>
        /// Creates a list out of the provided parameters
        /// </summary>
        /// <param name="Parms">The parameters to add</param>
        public ParameterArray(params Parameter[] Parms)
        {
            // A null params array yields an empty list instead of throwing.
            parameterList = Parms == null ? new List<Parameter>() : new List<Parameter>(Parms);
        }

        /// <summary>
        /// Appends a paramter to the list
        /// </summary>
        /// <param name="Param">The paramter to add</param>
        public void Add(Parameter Param)
        {
            // Null parameters are silently dropped, so Count reflects only non-null entries.
            if (Param != null)
            {
                parameterList.Add(Param);
            }
        }

        /// <summary>
        /// Appends multiple parameters to the list
        /// </summary>
        /// <param name="Parms">The parameters to add</param>
        public void AddRange(params Parameter[] Parms)
        {
            // Unlike Add, individual null elements inside Parms are still appended; only a null
            // array is ignored.
            if (Parms != null)
            {
                parameterList.AddRange(Parms);
            }
        }
        /// <summary>
        /// Clears the list of its parameters
        /// </summary>
        public void Clear()
        {
            parameterList.Clear();
        }
        /// <summary>
        /// Gets the number of parameters in the list
        /// </summary>
        public int Count
        {
            get { return parameterList.Count;}
        }
        /// <summary>
        /// Inserts the given parameter at the first position in the list; Moves all existing parameters down one position
        /// </summary>
        /// <param name="Param">The parameter to be added</param>
        public void InsertFirst(Parameter Param)
        {
            if (Param != null)
            {
                // Insertion at index 0 shifts every later parameter, so positional indexes held
                // elsewhere become off by one.
                parameterList.Insert(0, Param);
            }
        }
       /// <summary>
       /// Returns the list of parameters as an array
       /// </summary>
        public Parameter[] ToArray()
        {
            // Returns a copy; changes to the array do not affect this list.
            return parameterList.ToArray();
        }
       /// <summary>
       /// Converts the parameter list into an array of parameters
       /// </summary>
        public static implicit operator Parameter[](ParameterArray PA)
        {
            // A null ParameterArray throws here because ToArray is called on it.
            return PA.ToArray();
        }
       /// <summary>
       /// Gets the parameter at the given index
       /// </summary>
       /// <param name="index">The index (0-based) of the parameter to get</param>
        public Parameter this[int index]
        {
            get { return parameterList[index]; }
        }


        /// <summary>
        /// Enumerates in insertion order, with InsertFirst items ahead of earlier ones; modifying
        /// the list during enumeration throws.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return parameterList.GetEnumerator();
        }
    }
}
