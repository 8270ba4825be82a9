using TalviNix;
using UnityEngine;

namespace TalviNix
{
}
