/*
 * Previews CSV streams, five sample rows by default, and parses them with a column mapping.
 */
namespace SyviNia.Core.Services;

public interface ICsvBankStatementReader
{
    CsvPreview Preview(Stream csv, int sampleRows = 5);
    CsvParseResult Parse(Stream csv, CsvColumnMapping mapping);
}
