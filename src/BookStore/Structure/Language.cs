/*
 * Builds one locale's content from a server table: books, trial pairs, collections, categories and
 * FAQ entries. Books are parsed first into booksCache, because trial pairs, collections and
 * categories all look up ids through it. Temporarily free books are moved near the front of the
 * first category, and user preferences are saved once parsing ends. FillCategory and
 * FillCollection turn id lists into Book arrays.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using I2.Loc;

namespace BookStore.Structure
{
    public class Language
    {
        public Book[] books;
        public Collection[] collections;
        public Category[] categories;
        /// <summary>
        /// Maps each book key to its Book for this locale; filled in the constructor.
        /// </summary>
        public Dictionary<string, Book> booksCache;
        /// <summary>
        /// Maps a book key to another book key; only pairs where both keys are known books are
        /// kept.
        /// </summary>
        public Dictionary<string, string> trialBooks;
        public Help[] helps;

        public Language(Hashtable data) {
            List<string> eNewBooksIDs = new List<string>();

            // During the first session (Session below 2), every parsed book has IsNew cleared.
            var needNewBooksFirst = UserPreferences.instance.Session < 2;

            this.booksCache = new Dictionary<string, Book>();

            //parse and cache books
            var booksData = data.Get<ArrayList>("books", null);
            if (booksData != null && booksData.Count > 0) {
                this.books = new Book[booksData.Count];
                for (var i = 0; i < this.books.Length; i++) {
                    this.books[i] = new Book(booksData[i] as Hashtable);
                    this.books[i].language = this;
                    // Add throws if two books share a key.
                    this.booksCache.Add(this.books[i].key, this.books[i]);
                    if (needNewBooksFirst) {
                        this.books[i].IsNew = false;
                    }
                    // Temporarily free books are collected here and later placed in the first
                    // category.
                    if(this.books[i].IsTempFree) {
                        eNewBooksIDs.Add(this.books[i].key);
                    }
                }
            }
            
            this.trialBooks = new Dictionary<string, string>();
            var trialBooksData = data["trialbooks"] as Hashtable;
            if(trialBooksData != null) {
                foreach (DictionaryEntry pair in trialBooksData)
                {
                    if(this.booksCache.ContainsKey(pair.Key as string) && this.booksCache.ContainsKey(pair.Value as string)) {
                        this.trialBooks.Add(pair.Key as string, pair.Value as string);
                    }
                }
            }

            var collectionsData = data.Get<ArrayList>("collections", null);
            if (collectionsData != null)
            {
                this.collections = new Collection[collectionsData.Count];
                for (var i = 0; i < collections.Length; i++)
                {
                    this.collections[i] = new Collection(collectionsData[i] as Hashtable);
                    this.FillCollection(this.collections[i]);
                }
            }

            var categoriesData = data.Get<ArrayList>("categories", null);
            if (categoriesData != null) {
                this.categories = new Category[categoriesData.Count];
                for(var i = 0; i < categories.Length; i++) {
                    categories[i] = new Category(categoriesData[i] as Hashtable);
                    if (i == 0) {
                        var list = categories[i].booksID.ToList();

                        // Example: first category [a, b, c] and temporarily free [x]. x is removed
                        // if present, then inserted at index 2, giving [a, b, x, c]. When 2 + j is
                        // past the end of the list, Insert throws; the exception is logged and the
                        // loop goes on.
                        for (var j = 0; j < eNewBooksIDs.Count; j++) {
                            list.Remove(eNewBooksIDs[j]);
							try {
								list.Insert(2 + j, eNewBooksIDs [j]);
							} catch (Exception e) {
								NDebug.LogException (e);
							}
                        }
                        categories[i].booksID = list.ToArray();
					}
                    // Every category, the reordered first one included, gets its Book array filled
                    // from booksCache.
                    this.FillCategory(this.categories[i]);
                }
            }
            
            var helpData = data.Get<ArrayList>("faq", null);
            if (helpData != null) {
                helps = new Help[helpData.Count];
                for(var i = 0; i < helps.Length; i++) {
                    helps[i] = new Help(helpData[i] as Hashtable);
                }
            }
            
            UserPreferences.instance.Save();
        }

        /// <summary>
        /// Maps ids to cached books in order and drops unknown ids: [a, zz, b] with zz unknown
        /// gives [A, B]. An empty or null id list leaves books unchanged.
        /// </summary>
        public void FillCategory (Category category) {
            if (category.booksID == null || category.booksID.Length < 1) {
                return;
            }

            category.books = Array.FindAll(Array.ConvertAll(category.booksID, key => { Book book; this.booksCache.TryGetValue(key, out book); return book; }), b => b != null);
        }
        
        public void FillCollection (Collection collection) {
            if (collection.booksID == null || collection.booksID.Length < 1) {
                return;
            }

            collection.books = Array.FindAll(Array.ConvertAll(collection.booksID, key => { Book book; this.booksCache.TryGetValue(key, out book); return book; }), b => b != null);
        }
    }
}
