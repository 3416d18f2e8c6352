using System;
using System.Text;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Encapsulate the logic of opening tags scope.
    /// </summary>
    internal class TagScopeBuilder : IDisposable
    {
        /// <summary>
        /// String builder.
        /// </summary>
        private StringBuilder TagBuilder;

        /// <summary>
        /// Tag to open.
        /// </summary>
        private string Tag;

        /// <summary>
        /// Constructor of TagScopeBuilder.
        /// </summary>
        /// <param name="tagBuilder">String builder.</param>
        /// <param name="tag">Tag to open.</param>
        public TagScopeBuilder(StringBuilder tagBuilder, string tag)
        {
            // The opening tag is written as soon as the scope is created and the closing tag on
            // Dispose, so nested using blocks produce correctly nested XML.
            TagBuilder = tagBuilder;
            Tag = tag;
            OpenTag();
        }

        /// <summary>
        /// Closes all opened tags.
        /// </summary>
        public void Dispose()
        {
            CloseTag();
        }

        /// <summary>
        /// Opens tag.
        /// </summary>
        private void OpenTag()
        {
            // The tag name is inserted unescaped, so it must be a valid element name.
            TagBuilder.AppendFormat("<{0}>", Tag);
        }

        /// <summary>
        /// Closes tag.
        /// </summary>
        private void CloseTag()
        {
            TagBuilder.AppendFormat("</{0}>", Tag);
        }
    }
}
