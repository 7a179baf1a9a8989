/*
 * Eight facings numbered clockwise from north = 0 to northwest = 7.
 */
namespace PRIVIVAN.Model
{
    public enum FaceDir { north = 0, northeast, east, southeast, south, southwest, west, northwest }
}
