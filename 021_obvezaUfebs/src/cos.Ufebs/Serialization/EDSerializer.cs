/*
 * Serializer that knows every ED subclass in the cos.Ufebs namespace, found by reflection over its
 * own assembly.
 */
using System.Linq;
using obveza.Ufebs;
using obveza.Ufebs.Serialization;

namespace cos.Ufebs.Serialization
{
	public class EDSerializer : XmlDocSerializer
	{
		public EDSerializer() : base(typeof(EDSerializer).Assembly.GetTypes().Where(t => t.Namespace == "cos.Ufebs" && typeof(ED).IsAssignableFrom(t)))
		{
		}
	}
}
