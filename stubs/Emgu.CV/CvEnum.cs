// Stands in for Emgu CV's enums: only the values klib uses, numbered as OpenCV numbers them.
namespace Emgu.CV.CvEnum
{
    public enum CHAIN_APPROX_METHOD
    {
        CV_CHAIN_APPROX_SIMPLE = 2
    }

    public enum RETR_TYPE
    {
        CV_RETR_TREE = 3
    }

    public enum TM_TYPE
    {
        CV_TM_CCOEFF_NORMED = 5
    }
}
