/*
 * Converts between a terminal user record and the terminal library's Record, carrying the
 * identifier, first and last name fields and a face template. The conversion is not symmetric:
 * ToMaciRecord writes the template from Face, while FromMaciRecord puts the template it reads into
 * FirstFinger and leaves Face null. A record that is read back and written out again therefore
 * loses its template unless Face is set first.
 */
using Domain.DTOs.BiometricFormats;
using Morpho.MorphoAccess.Maci;

namespace Domain.DTOs
{
    /// <summary>
    /// A user record on a terminal.
    /// </summary>
    public class DeviceRecordDTO
    {
        /// <summary>
        /// The same field keys are used for writing and for reading, so both directions agree.
        /// </summary>
        private const string FIRST_NAME_FIELD = "first_name";
        private const string LAST_NAME_FIELD = "last_name";

        public DeviceRecordDTO(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// The face template to write to the terminal.
        /// </summary>
        public Face Face { get; set; }

        /// <summary>
        /// The face template read back from the terminal.
        /// </summary>
        public Face FirstFinger { get; set; }

        public string FirstFingerURI
        {
            // Gives null when no template object was read back.
            get { return FirstFinger?.URI; }
        }

        public static DeviceRecordDTO FromMaciRecord(Record record)
        {
            return new DeviceRecordDTO(record.GetRecordId())
            {
                FirstName = record.GetPublicField(FIRST_NAME_FIELD),
                LastName = record.GetPublicField(LAST_NAME_FIELD),
                FirstFinger = new Face(record.GetFaceTemplate())
            };
        }

        public Record ToMaciRecord()
        {
            Record record = new Record(Identifier);
            record.SetPublicField(FIRST_NAME_FIELD, FirstName);
            record.SetPublicField(LAST_NAME_FIELD, LastName);
            // When Face is null, no template is set and only the identifier and names are written.
            if (Face != null)
            {
                record.SetFaceTemplate(Face.URI);
            }
            return record;
        }
    }
}
