/*
 * Result values: mbrCancel is 0, and mbrOK to mbrExit are numbered 1 to 4.
 */
namespace Reports
{
    public enum mbResultType {mbrCancel = 0, mbrOK, mbrYes, mbrNo, mbrExit};
}
