/*
 * Records one install or update step: when it ran, the version it moved from and the one it moved
 * to, and where the workspace copy taken beforehand is kept. Each new instance gets a fresh Id.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Model
{
    [DataContract]
    public class Action
    {
        public Action()
        {
            Id = Guid.NewGuid();
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public DateTime DatePerformed { get; set; }

        [DataMember]
        public Version FromVersion { get; set; }

        [DataMember]
        public Version ToVersion { get; set; }

        /// <summary>
        /// Null when Backup took no copy because no version was installed.
        /// </summary>
        [DataMember]
        public string BackupDirectory { get; set; }
    }
}
