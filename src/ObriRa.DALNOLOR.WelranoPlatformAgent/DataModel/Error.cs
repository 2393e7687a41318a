using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    public enum Severity
    {
        Alarm,
        Warning,
        Info
    }

    public enum Source
    {
        Controller,
        Agent,
        Gateway
    }

    /// <summary>
    /// A chamber error or an info event. Equality and hash use only the fields fixed at
    /// construction, so setting Resolved or TimestampUtc keeps an error at its place in a hash set.
    /// </summary>
    public class Error
    {
        public int Id { get; }
        public string Text { get; }
        public Severity Severity { get; }
        public Source Source { get; }
        public bool Resolved { get; set; }
        public DateTime TimestampUtc { get; set; }

        public Error(int id, string text, Severity severity, Source source)
        {
            Id = id;
            Text = text;
            Severity = severity;
            Source = source;
        }

        public override bool Equals(object obj)
        {
            return obj is Error other && Id == other.Id && Text == other.Text && Severity == other.Severity && Source == other.Source;
        }

        /// <summary>
        /// The same in every process (string.GetHashCode is randomized per process), because the
        /// persisted error cache is signed with it.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 23 + Id;
                foreach (var c in Text ?? "")
                {
                    hash = hash * 23 + c;
                }
                hash = hash * 23 + (int)Severity;
                hash = hash * 23 + (int)Source;
            }
            return hash;
        }

        public override string ToString()
        {
            return $"{Id} {Severity} {Text}";
        }
    }
}
