// Stand-in for XNA Framework 3.1's Effect (Microsoft.Xna.Framework.Graphics). The code it is given
// is the effect's source with its #includes expanded (see stubs/FxCompiler); it reads the
// techniques, passes and top-level parameters from it. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CompilerOptions { None }

    public enum EffectParameterClass { Scalar, Vector, MatrixRows, MatrixColumns, Struct }

    public enum EffectParameterType { Void, Bool, Int32, Single, String }

    public class EffectPool
    {
    }

    public class Effect : IDisposable
    {
        private static readonly Regex comments = new Regex(@"//[^\n]*|/\*[\s\S]*?\*/|^[ \t]*#[^\n]*", RegexOptions.Multiline);
        private static readonly Regex annotations = new Regex(@"<[^>]*>");
        private static readonly Regex technique = new Regex(@"^\s*technique\w*\s*(?<name>\w*)", RegexOptions.IgnoreCase);
        private static readonly Regex pass = new Regex(@"\bpass\b\s*(?<name>\w*)", RegexOptions.IgnoreCase);
        private static readonly Regex declaration = new Regex(@"^\s*(?:(?<static>static)\s+|(?:uniform|extern|shared|const|volatile|row_major|column_major)\s+)*(?<type>\w+(?:\s*<[^>]*>)?)\s+(?<name>\w+)\b(?!\s*\()\s*(?:\[\s*(?<count>\d+)\s*\])?\s*(?::\s*\w+\s*)?(?:<(?<annotations>[^>]*)>)?");

        /// <summary>
        /// The device, options and pool go unused here, unlike XNA, whose Effect shares parameters
        /// between effects through the pool.
        /// </summary>
        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
        {
            Techniques = new EffectTechniqueCollection();
            Parameters = new EffectParameterCollection();

            // Top-level statements end with ';' or with the block that closes a function, struct or
            // technique; ';' inside an annotation's <...> does not end one.
            string code = comments.Replace(Encoding.UTF8.GetString(effectCode), " ");
            int depth = 0, angle = 0, start = 0, blockStart = 0;
            bool declarationBlock = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '{' && depth++ == 0)
                {
                    blockStart = i + 1;
                    declarationBlock = annotations.Replace(code.Substring(start, i - start), "").Contains("=");
                }
                else if (c == '}' && --depth == 0 && !declarationBlock)
                {
                    string header = code.Substring(start, blockStart - 1 - start);
                    Match m = technique.Match(header);
                    if (m.Success)
                        Techniques.Add(new EffectTechnique(m.Groups["name"].Value, pass.Matches(code.Substring(blockStart, i - blockStart))));
                    start = i + 1;
                }
                else if (depth == 0 && c == '<')
                    angle++;
                else if (depth == 0 && c == '>')
                    angle--;
                else if (depth == 0 && angle == 0 && c == ';')
                {
                    Declare(code.Substring(start, i - start));
                    start = i + 1;
                }
            }
            CurrentTechnique = Techniques.Count > 0 ? Techniques[0] : null;
        }

        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public EffectParameterCollection Parameters { get; private set; }

        private void Declare(string statement)
        {
            Match m = declaration.Match(statement);
            if (!m.Success || m.Groups["static"].Success)
                return;

            EffectParameter parameter = new EffectParameter(m.Groups["name"].Value, m.Groups["type"].Value);
            if (m.Groups["count"].Success)
                for (int i = int.Parse(m.Groups["count"].Value); i > 0; i--)
                    parameter.Elements.Add(new EffectParameter(parameter.Name, m.Groups["type"].Value));
            foreach (string annotation in m.Groups["annotations"].Value.Split(';'))
            {
                Match a = Regex.Match(annotation, @"^\s*(?<type>\w+)\s+(?<name>\w+)\s*=\s*""?(?<value>[^""]*)""?\s*$");
                if (a.Success)
                    parameter.Annotations.Add(new EffectAnnotation(a.Groups["name"].Value, new EffectParameter(null, a.Groups["type"].Value).ParameterType, a.Groups["value"].Value));
            }
            Parameters.Add(parameter);
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name, MatchCollection passes)
        {
            Name = name;
            Passes = new EffectPassCollection();
            foreach (Match m in passes)
                Passes.Add(new EffectPass(m.Groups["name"].Value));
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectParameter
    {
        private static readonly Regex numeric = new Regex(@"^(?:(?<type>bool|u?int|half|float|double)(?<columns>[1-4])?(?<rows>x[1-4])?|(?<vector>vector)|(?<rows>matrix))\b", RegexOptions.IgnoreCase);
        /// <summary>
        /// This starts as null, so a parameter reads as false, 0 or 0f until it is set, whatever
        /// initializer the source gives it. XNA starts it at the compiled initial value.
        /// </summary>
        private object value;

        internal EffectParameter(string name, string type)
        {
            Name = name;
            Annotations = new EffectAnnotationCollection();
            Elements = new EffectParameterCollection();
            // This always stays empty in this stub, unlike XNA, which lists the members of a
            // struct parameter here.
            StructureMembers = new EffectParameterCollection();

            Match m = numeric.Match(type);
            EffectParameterType parameterType;
            if (m.Success)
            {
                string scalar = m.Groups["type"].Success ? m.Groups["type"].Value : type.Substring(type.IndexOf('<') + 1).TrimStart();
                ParameterType = scalar.StartsWith("bool") ? EffectParameterType.Bool : scalar.StartsWith("int") || scalar.StartsWith("uint") ? EffectParameterType.Int32 : EffectParameterType.Single;
                ParameterClass = m.Groups["rows"].Success ? EffectParameterClass.MatrixRows : m.Groups["columns"].Success || m.Groups["vector"].Success ? EffectParameterClass.Vector : EffectParameterClass.Scalar;
            }
            else if (Enum.TryParse(type, true, out parameterType) && parameterType == EffectParameterType.String)
                ParameterType = parameterType;
            else
                ParameterClass = EffectParameterClass.Struct;
        }

        public string Name { get; private set; }
        public EffectParameterClass ParameterClass { get; private set; }
        public EffectParameterType ParameterType { get; private set; }
        public EffectAnnotationCollection Annotations { get; private set; }
        public EffectParameterCollection Elements { get; private set; }
        public EffectParameterCollection StructureMembers { get; private set; }

        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }

        public bool GetValueBoolean() { return Convert.ToBoolean(value ?? false); }
        public int GetValueInt32() { return Convert.ToInt32(value ?? 0); }
        public float GetValueSingle() { return Convert.ToSingle(value ?? 0f); }
    }

    public class EffectAnnotation
    {
        private readonly string value;

        internal EffectAnnotation(string name, EffectParameterType parameterType, string value)
        {
            Name = name;
            ParameterType = parameterType;
            this.value = value;
        }

        public string Name { get; private set; }
        public EffectParameterType ParameterType { get; private set; }

        /// <summary>
        /// This returns the annotation's raw text whatever its type, unlike XNA, which throws
        /// InvalidCastException for an annotation that is not a string.
        /// </summary>
        public string GetValueString()
        {
            return value;
        }
    }

    public class EffectCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly Func<T, string> nameOf;

        internal EffectCollection(Func<T, string> nameOf)
        {
            this.nameOf = nameOf;
        }

        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public T this[string name] { get { return items.Find(item => nameOf(item) == name); } }

        internal void Add(T item)
        {
            items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class EffectTechniqueCollection : EffectCollection<EffectTechnique>
    {
        internal EffectTechniqueCollection() : base(technique => technique.Name) { }
    }

    public class EffectPassCollection : EffectCollection<EffectPass>
    {
        internal EffectPassCollection() : base(pass => pass.Name) { }
    }

    public class EffectParameterCollection : EffectCollection<EffectParameter>
    {
        internal EffectParameterCollection() : base(parameter => parameter.Name) { }
    }

    public class EffectAnnotationCollection : EffectCollection<EffectAnnotation>
    {
        internal EffectAnnotationCollection() : base(annotation => annotation.Name) { }
    }
}
