/*
 * Moving average kept in a ring buffer: pointer is the next slot to overwrite, and counter counts
 * writes, capped at the buffer length when averaging, so early reads average only the filled
 * slots.
 */
using System;
using UnityEngine;

namespace Bowser
{
    public class SmoothNumber
    {
        private float[] values;
        private int counter;
        private int pointer;

        public SmoothNumber(int count)
        {
            values = new float[count];
        }

        public SmoothNumber(int count, float initialValue) : this(count)
        {
            SetAllValues(initialValue);
        }

        public void SetAllValues(float value)
        {
            Array.Fill(values, value);
            counter = values.Length;
        }

        /// <summary>
        /// Example: with count 3, after adding 2 and 4 the result is 3; a fourth value overwrites
        /// the oldest slot.
        /// </summary>
        public float GetSmoothValue()
        {
            float result = 0;
            int count = Mathf.Min(counter, values.Length);
            if (count == 0)
            {
                return 0;
            }
            for (int i = 0; i < count; i++)
            {
                result += values[i];
            }
            return result / count;
        }

        public void AddValue(float value)
        {
            values[pointer] = value;
            pointer = (pointer + 1 + values.Length) % values.Length;
            counter++;
        }
    } 
}
