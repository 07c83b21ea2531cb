namespace Raltero.Metrics
{
    using System;
    using System.Collections.Generic;
    using Utils;

    /// <summary>
    /// Where a metric lives in the tree: parts joined by '/', such as "slots/bonus".
    /// </summary>
    public class MetricPath
    {
        private const char Separator = '/';
        private readonly string[] parts;

        public MetricPath(string path)
        {
            Validation.CheckString(path, "path");
            this.parts = path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            Validation.Check(this.parts.Length > 0, "path");
        }

        public IEnumerable<string> Parts
        {
            get { return this.parts; }
        }

        public override string ToString()
        {
            return string.Join(Separator.ToString(), this.parts);
        }
    }

    /// <summary>
    /// The name of a metric within its path, such as "kills".
    /// </summary>
    public class MetricName
    {
        public MetricName(string name)
        {
            this.Name = Validation.CheckString(name, "name");
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// A metric's path and name; ids with the same text are the same metric.
    /// </summary>
    public class MetricId : IEquatable<MetricId>
    {
        public MetricId(MetricPath path, MetricName name)
        {
            this.Path = Validation.CheckNotNull(path, "path");
            this.Name = Validation.CheckNotNull(name, "name").Name;
        }

        public MetricPath Path { get; private set; }

        public string Name { get; private set; }

        public bool Equals(MetricId other)
        {
            return other != null && this.ToString() == other.ToString();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as MetricId);
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", this.Path, this.Name);
        }
    }
}
