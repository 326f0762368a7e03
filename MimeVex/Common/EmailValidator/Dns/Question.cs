using System;
using System.Text;

namespace MimeVex.Common.EmailValidator.Dns
{
        /// <summary>
        /// DNS Question class.
        /// </summary>
        internal class Question
        {
                /// <summary>
                /// DNS class of question.
                /// </summary>
                /// <seealso cref="Dns.Message.CLASS_IN"/>
                protected int cls;

                /// <summary>
                /// DNS Name to question.
                /// </summary>
                protected String name;

                /// <summary>
                /// DNS type of question.
                /// </summary>
                /// <seealso cref="Dns.Message.TYPE_A"/>
                protected int type;

                /// <summary>
                /// Constructs a question.
                /// </summary>
                public Question()
                {
                }

                /// <summary>
                /// Contructs a question.
                /// </summary>
                /// <param name="name">DNS Name to query.</param>
                /// <param name="type">QUESTION type.</param>
                /// <param name="cls">DNS class of this question.</param>
                public Question(String name, int type, int cls)
                {
                        this.name = name;
                        this.type = type;
                        this.cls = cls;
                }

                /// <summary>
                /// Gets DNS class.
                /// </summary>
                public int GetDnsClass()
                {
                        return cls;
                }
                /// <summary>
                /// Gets name of DNS question resource.
                /// </summary>
                public virtual String GetName()
                {
                        return name;
                }

                /// <summary>
                /// Gets DNS type of resource.
                /// </summary>
                public int GetType()
                {
                        return type;
                }


                /// <summary>
                /// Convert question to a bunch of strings.
                /// </summary>
                public override String ToString()
                {
                        // Type is not printed, only name and class.
                        return "Name=" + name + ",Class=" + Message.ClassToString(cls);
                }
        }



        /// <summary>
        /// Base resource for all DNS resources in a DNS response message.
        /// </summary>
        internal class Resource : Question
        {
                private String details;

                public int ResourceType;

                /// <summary>
                /// Seconds to cache resource before requering.
                /// </summary>
                protected int timeToLive;

                public Resource(String name, int type, int cls, int timeToLive)
                        : base(name, type, cls)
                {
                        this.timeToLive = timeToLive;
                        details = null;
                }

                /// <summary>
                /// Gets time in seconds to live from now.
                /// </summary>
                public long GetTimeToLive()
                {
                        return timeToLive;
                }

                /// <summary>
                /// This overload compares TTL too, so the same record with a different TTL counts
                /// as unequal.
                /// </summary>
                public bool Equals(Resource r)
                {
                        return (name == r.name) && (type == r.type) && (cls == r.cls) && (timeToLive == r.timeToLive);
                }

                internal virtual void pack(Message message)
                {
                        message.packInt(timeToLive);
                        // Writes a zero data length after the TTL; no resource data follows from
                        // this base method.
                        message.packShort(0);
                }


                public override String ToString()
                {
                        // Splits the TTL into units; 3725 seconds prints as "1 hour(s) 2
                        // minutes(s) 5 second(s)".
                        System.TimeSpan t = new System.TimeSpan(0, 0, 0, timeToLive, 0);
                        String s = base.ToString() + ",TTL=" + timeToLive;
                        s += " (";
                        if (t.Days > 0) s += t.Days + " day(s) ";
                        if (t.Hours > 0) s += t.Hours + " hour(s) ";
                        if (t.Minutes > 0) s += t.Minutes + " minutes(s) ";
                        if (t.Seconds > 0) s += t.Seconds + " second(s) ";
                        s = s.Trim();
                        s += ") ";
                        if (details != null) s += ",[" + details + "]";
                        return s;
                }

                internal virtual int unpack(byte[] data, int pos, int length, Message message)
                {
                        StringBuilder sb = new StringBuilder();
                        // The base form reads the record data as a possibly compressed name and
                        // keeps it as text details.
                        pos = message.uncompress(pos, sb);

                        details = sb.ToString();
                        return pos;
                }
        }
}
