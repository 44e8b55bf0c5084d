using System;
using System.Collections;
using System.Collections.Generic;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// A comment a user has left on a value.
    /// </summary>
    public class UserComment
    {
        private string _author;
        private DateTime _lastModified;
        private string _commentText;

        public UserComment(string author, DateTime lastModified, string commentText)
        {
            _author = author;
            _lastModified = lastModified;
            _commentText = commentText;
        }

        public string Author
        {
            get { return _author; }
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
        }

        public string CommentText
        {
            get { return _commentText; }
        }
    }

    public interface IUserComment
    {
        UserComment UserComment { get; set; }
    }

    /// <summary>
    /// The columns of a cost line item that can carry a comment; persisted as numbers.
    /// </summary>
    public enum CostValueUserCommentColumn
    {
        Quantity = 0,
        UnitRate = 1
    }

    /// <summary>
    /// The comments of a cost line item by column; setting a column to null removes its comment.
    /// </summary>
    public class CostValueUserCommentDictionary : IEnumerable<Tuple<CostValueUserCommentColumn, UserComment>>
    {
        private SortedDictionary<CostValueUserCommentColumn, UserComment> _comments = new SortedDictionary<CostValueUserCommentColumn, UserComment>();

        public UserComment this[CostValueUserCommentColumn column]
        {
            get
            {
                UserComment comment;
                return _comments.TryGetValue(column, out comment) ? comment : null;
            }
            set
            {
                if (value == null)
                {
                    _comments.Remove(column);
                }
                else
                {
                    _comments[column] = value;
                }
            }
        }

        public IEnumerator<Tuple<CostValueUserCommentColumn, UserComment>> GetEnumerator()
        {
            foreach (KeyValuePair<CostValueUserCommentColumn, UserComment> comment in _comments)
            {
                yield return Tuple.Create(comment.Key, comment.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
