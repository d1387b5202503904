/*
 * Holds one FAQ entry, taking its title from the question field and its description from the
 * answer field.
 */
using System.Collections;
using I2.Loc;

namespace BookStore.Structure
{
	public class Help
	{
		public string title;
		public string description;

		public Help(Hashtable data) {
			this.description = data.Get<string>("answer");
			this.title = data.Get<string>("question");
		}
		
	}
}
