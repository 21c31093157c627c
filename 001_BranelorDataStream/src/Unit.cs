using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Physical unit of a value: the unit type and its power of ten (e.g. -3 for milli).
    /// </summary>
    public class Unit
    {
        public int Exponent { get; set; }
        public enUnit Type { get; set; }

        public Unit()
        {
            Exponent = 0;
            Type = enUnit.Undefined;
        }

        public Unit(Unit unit)
        {
            Exponent = unit.Exponent;
            Type = unit.Type;
        }
    }
}
