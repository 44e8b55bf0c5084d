/*
 * The value constructor captures a QValue's fields, and the parameterless one lets a reader build
 * an empty proxy and fill it. Update writes the fields back in a fixed order: first the unit, then
 * the value or null state, then the lock, then the comment.
 */
using System;
using RalnoTo.Common.Persistence;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// The persisted form of a QValue: its value as invariant text in its unit, the unit, lock, null state
    /// and comment.
    /// </summary>
    public class QValueProxy : IPersistable
    {
        public QValueProxy()
        {
        }

        public QValueProxy(QValue value)
        {
            Value = value.ToString(true);
            Unit = (int)value.UnitID;
            Locked = value.IsLocked;
            Null = value.IsNull;
            // Without a comment, the comment fields stay null, and Update then reads the null
            // CommentText as meaning no comment.
            if (value.UserComment != null)
            {
                CommentAuthor = value.UserComment.Author;
                CommentLastModified = value.UserComment.LastModified;
                CommentText = value.UserComment.CommentText;
            }
        }

        public string Value { get; set; }

        public int Unit { get; set; }

        public bool Locked { get; set; }

        public bool Null { get; set; }

        public string CommentAuthor { get; set; }

        public DateTime CommentLastModified { get; set; }

        public string CommentText { get; set; }

        internal void Update(QValue value)
        {
            // The unit is changed before parsing, because the text was written in the value's own
            // unit, so it must be read in that unit.
            value.ChangeUnit((QUnitID)Unit);
            // The Null flag takes precedence over any text, and a missing Value is parsed as an
            // empty string.
            if (Null)
            {
                value.ResetToNull();
            }
            else
            {
                value.Parse(Value ?? String.Empty, true);
            }
            value.IsLocked = Locked;
            // Any existing comment is replaced, or cleared when CommentText is null.
            value.UserComment = CommentText != null ? new UserComment(CommentAuthor, CommentLastModified, CommentText) : null;
        }
    }
}
