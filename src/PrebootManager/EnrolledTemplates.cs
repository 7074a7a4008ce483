/*
 * Pairs a name with a list of finger index strings.
 */
using System.Collections.Generic;

namespace PrebootManager
{
    public class EnrolledTemplates
    {
        public string Name { get; set; }

        public List<string> FingerIndex { get; set; }
    }
}
