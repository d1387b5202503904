/*
 * Builds a category from a server table: its title, a book type taken from the book_type string,
 * and its list of book ids. books is not set here; Language.FillCategory fills it from booksID.
 */
using System;
using System.Collections;
using I2.Loc;
using BookStore;

namespace BookStore.Structure
{
    public class Category
    {
        public string title;
        public Book.Type type;
        public string[] booksID;
        public Book[] books;

        public Category(Hashtable data) {
            this.title = data.Get<string>("title");

			// Unknown or missing book_type values give Book.Type.Undefined.
			switch (data["book_type"] as string)
            {
                case "2d_book":
                    type = Book.Type.Book2D;
                    break;

                case "3d_book":
                    type = Book.Type.Book3D;
                    break;

                case "audiobook":
                    type = Book.Type.AudioBook;
                    break;

                case "interactive_cartoon":
                    type = Book.Type.InteractiveСartoon;
                    break;

                case "all":
                    type = Book.Type.AllBooks;
                    break;

                default:
                    type = Book.Type.Undefined;
                    break;
            }

			// Without a books list, booksID stays null; entries that are not strings become null
			// ids.
			var booksID = data.Get<ArrayList>("books", null);
            if (booksID != null)
            {
                this.booksID = new string[booksID.Count];
                for (var i = 0; i < this.booksID.Length; i++)
                {
                    this.booksID[i] = booksID[i] as string;
                }
            }
        }

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public Category() {
        }
    }
}
