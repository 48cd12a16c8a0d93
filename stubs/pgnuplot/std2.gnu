# std2.gnu: the two-spectra plot template of i-Spec's gnuplot folder, part of the pgnuplot.exe stand-in (the program's own std2.gnu is not here).
# Called as: call 'std2.gnu' data1 data2 title 'x1:x2' 'y1:y2' 'width, height' name1 name2 output.png
set terminal png size @ARG6
set output ARG9
set title ARG3
set xrange [@ARG4]
set yrange [@ARG5]
plot ARG1 with lines title ARG7, ARG2 with lines title ARG8
