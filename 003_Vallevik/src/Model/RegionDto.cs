/*
 * Province and City each carry an id, a code and a name, and a province lists its cities, giving a
 * two-level region tree.
 */
using System.Collections.Generic;

namespace Vallevik.Model
{
    public class Province
    {
        public int Id { get; set; }

        public string Code { get; set; }
        public string Name { get; set; }
        
        public IList<City> Cities { get; set; }
    }

    public class City
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
