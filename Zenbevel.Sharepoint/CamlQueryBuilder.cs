using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// CAML query builder.
    /// </summary>
    internal static class CamlQueryBuilder
    {
        /// <summary>
        /// Creates query for searching possible deployment objects by name(s) among documents.
        /// </summary>
        /// <returns>String CAML query.</returns>
        public static string CreateDocumentsSearchRequest(List<string> originSoughtParts)
        {
            List<string> soughtParts = RemoveEmptySoughtParts(originSoughtParts);

            StringBuilder queryBuilder = new StringBuilder();
            // The And wrapper is only opened when there are sought parts; a null in a using
            // statement is allowed and simply skips disposal.
            using (new TagScopeBuilder(queryBuilder, "Where"))
            using (soughtParts.Count > 0 ? new TagScopeBuilder(queryBuilder, "And") : null)
            {
                // With no sought parts the query only requires DocIcon to be set, which matches
                // every document.
                using (new TagScopeBuilder(queryBuilder, "IsNotNull"))
                {
                    queryBuilder.Append("<FieldRef Name='DocIcon' />");
                }

                AddSoughtParts(queryBuilder, soughtParts);
            }

            return queryBuilder.ToString();
        }

        /// <summary>
        /// Adds sought parts into CAML query through building subqueries on the deeper levels.
        /// </summary>
        /// <param name="queryBuilder">CAML builder</param>
        /// <param name="soughtParts">List of words.</param>
        private static void AddSoughtParts(StringBuilder queryBuilder, List<string> soughtParts)
        {
            if (soughtParts.Count > 0)
            {
                // CAML And takes two operands, so terms are nested in pairs; for parts a, b, c the
                // result is And(a, And(b, c)).
                using (soughtParts.Count > 1 ? new TagScopeBuilder(queryBuilder, "And") : null)
                {
                    AppendSoughtPart(queryBuilder, soughtParts[0]);
                    AddSoughtParts(queryBuilder, soughtParts.GetRange(1, soughtParts.Count - 1));
                }
            }
        }

        /// <summary>
        /// Appends sought part to query.
        /// </summary>
        /// <param name="queryBuilder">CAML builder</param>
        /// <param name="sought">Word to search.</param>
        private static void AppendSoughtPart(StringBuilder queryBuilder, string sought)
        {
            using (new TagScopeBuilder(queryBuilder, "Contains"))
            {
                queryBuilder.Append("<FieldRef Name='FileLeafRef'/>");
                queryBuilder.Append("<Value Type='File'>");
                // The search word is XML escaped so characters such as < or & in the name cannot
                // break the query markup.
                queryBuilder.Append(SecurityElement.Escape(sought));
                queryBuilder.Append("</Value>");
            }
        }

        /// <summary>
        /// Creates query for searching possible deployment objects by name(s) among attachements.
        /// </summary>
        /// <returns>String CAML query.</returns>
        public static string CreateAttachementsSearchRequest(List<string> originSoughtParts)
        {
            // The sought parts are cleaned but not used; this query always matches every item with
            // at least one attachment.
            List<string> soughtParts = RemoveEmptySoughtParts(originSoughtParts);

            StringBuilder queryBuilder = new StringBuilder();
            using (new TagScopeBuilder(queryBuilder, "Where"))
            {
                using (new TagScopeBuilder(queryBuilder, "Gt"))
                {
                    queryBuilder.Append("<FieldRef Name='Attachments' />");
                    queryBuilder.Append("<Value Type='Attachments'>0</Value>");
                }
            }
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Trims empty sought parts.
        /// </summary>
        /// <param name="soughtParts">List of sought parts.</param>
        /// <returns>List of trimmed sought parts.</returns>
        private static List<string> RemoveEmptySoughtParts(List<string> soughtParts)
        {
            List<string> trimmedParts = new List<string>();
            foreach (string part in soughtParts)
            {
                // Parts are trimmed first so that whitespace only entries are also dropped; a null
                // entry would throw here.
                string trimmedPart = part.Trim();
                if (!string.IsNullOrEmpty(trimmedPart))
                {
                    trimmedParts.Add(trimmedPart);
                }
            }

            return trimmedParts;
        }
    }
}
