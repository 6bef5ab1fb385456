/*
 * An empty component with no fields or methods.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class OpenBugReportViewer : MonoBehaviour
    {

    }
}
