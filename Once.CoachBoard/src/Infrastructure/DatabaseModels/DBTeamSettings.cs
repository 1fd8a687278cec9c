/*
 * A named team record with an optional image and dates; each instance gets a fresh GUID Id on
 * construction.
 */
using System;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBTeamSettings
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public byte[] Image { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        public DBTeamSettings()
        {
            Id = Guid.NewGuid().ToString();
        }
    }
}
