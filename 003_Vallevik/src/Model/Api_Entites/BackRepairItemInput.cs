/*
 * Input that pairs an original image id with a mark string and has no behavior.
 */
using System;

namespace Vallevik.Model.Api_Entites
{
    public class BackRepairItemInput
    {
        public Int64 originalImageId;
        public string mark;
    }
}
