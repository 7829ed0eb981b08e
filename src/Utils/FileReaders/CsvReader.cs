/*
 * Reads a comma-separated file in one of two shapes. ReadFile builds a two-dimensional string
 * array through a CreateTwoDimensionalArray extension from Utils, and ReadFileAsLists returns one
 * list per line. Every comma splits a field, with no quote handling.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using System.IO;

namespace Utils.FileReaders
{
    public static class CsvReader
    {
        public static string[,] ReadFile(string filePath)
        {
            var lines = File.ReadAllLines(filePath);
            return ParseStringLines(lines);
        }

        public static List<List<string>> ReadFileAsLists(string filePath)
        {
            // Rows keep their own lengths here, and an empty line gives one empty field.
            return File.ReadAllLines(filePath)
                .Select(line => line.Split(','))
                .Select(r => r.ToList())
                .ToList();
        }
                
        private static string[,] ParseStringLines(string[] lines)
        {
            return lines.Select(line => line.Split(',')).ToArray().CreateTwoDimensionalArray();
        }
    }
}
